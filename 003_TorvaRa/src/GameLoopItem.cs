/*
 * One game loop entry whose description is looked up by a translation key built from its image
 * name.
 */
using TorvaRa;

using System;

[Serializable]
public struct GameLoopItem
{
    public string imageName;
    public string description;

    public string Description
    {
        get
        {
            return Translation.Get("Panels/GameLoopPanel/{0}/Description", imageName);
        }
    }
}
