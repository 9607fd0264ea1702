/// <summary>
/// MergeEnabled is fixed to return false.
/// </summary>
public static class PluralStringMergeController
{
    public static bool MergeEnabled
    {
        get
        {
            return false; 
        }
    }
}
