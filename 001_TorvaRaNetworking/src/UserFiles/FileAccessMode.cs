/*
 * File visibility setting, with Private = 0 and Public = 1.
 */
namespace TorvaRa.Networking.UserFiles
{
    public enum FileAccessMode{
        Private,
        Public
    }
}
