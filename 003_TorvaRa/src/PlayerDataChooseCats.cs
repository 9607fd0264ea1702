using System;
using System.Collections.Generic;

/// <summary>
/// The cats offered at the start and the first adopted cat.
/// </summary>
[Serializable]
public struct PlayerDataChooseCats
{
    public KittyItem FirstAdoptedKitty;
    public List<KittyItem> Kitties;
}
