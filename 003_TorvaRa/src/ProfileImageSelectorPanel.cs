/*
 * Builds a list of selectable profile-picture cells. The entries are four stock cats, a shuffled
 * pick of rare and common cats from the player's collection, and the Facebook picture when one is
 * available. Each show clears the old cells, rebuilds the profile list and instantiates one cell
 * per entry. Each cell gets a frame material chosen from panelColours by position and a tap
 * callback that marks only that cell selected and writes the choice to PlayerManager. Hiding
 * destroys the cells and then has PlayerManager save the profile choice.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public struct ProfileData
{
    /// <summary>
    /// The identifier is a cat ID for Cat entries and "FB" for the Facebook entry; the constructor
    /// defaults to Cat.
    /// </summary>
    public enum ProfileDataType { Cat, Facebook }
    
    public string identifier;
    public ProfileDataType profileDataType;

    public ProfileData(string identifier, ProfileDataType profileDataType = ProfileDataType.Cat)
    {
        this.identifier = identifier;
        this.profileDataType = profileDataType;
    }
}

public class ProfileImageSelectorPanel : Panel
{
    #region Unity inspector
    [Header("Components")]
    [SerializeField] private Transform scrollContent;
    [SerializeField] private ProfileImageCell cellPrefab;
    /// <summary>
    /// Colour names indexed by cell position. They pick the frame material and are stored with the
    /// chosen picture, so the array needs one entry per profile, which is at most 12 given
    /// PopulateProfiles.
    /// </summary>
    [SerializeField] private string[] panelColours;
    [SerializeField] private ProfileImageCell facebookProfileCell;
    #endregion

    #region Cache
    /// <summary>
    /// Created lazily in PopulateCells; ClearCells calls Clear on it, so it must exist before any
    /// ClearCells call.
    /// </summary>
    private System.Collections.Generic.List<ProfileImageCell> cells;
    #endregion
    
    #region Properties

    /// <summary>
    /// Created on first access, so PopulateProfiles can Clear and Add without a null check.
    /// </summary>
    private System.Collections.Generic.List<ProfileData> Profiles
    {
        get
        {
            if (profiles == null)
            {
                profiles = new System.Collections.Generic.List<ProfileData>();
            }
            return profiles;
        }
    }

    public bool FtuEnabled { get; set; }
    private System.Collections.Generic.List<ProfileData> profiles;

    #endregion
    #region Panel API

    protected override void OnShow()
    {
        base.OnShow();
        PopulateCells();
    }

    protected override void OnHide()
    {
        ClearCells();
        
        PlayerManager.Instance.SaveProfileKitty();
        
        base.OnHide();
    }
    
    private void ClearCells()
    {
        // Destroy takes effect at the end of the frame; the cells list is emptied right away.
        foreach (Transform child in scrollContent)
        {
            Destroy(child.gameObject);
        }
        
        cells.Clear();
    }
    
    private void PopulateCells()
    {
        if (cells == null)
        {
            cells = new System.Collections.Generic.List<ProfileImageCell>();
        }

        // Removes cells left from an earlier show; this relies on the lazy creation just above.
        ClearCells();

        PopulateProfiles(4);
        
        // The position passed to Configure and the index into panelColours, counting only cells
        // that were actually created.
        var i = 0;
        foreach (var profile  in Profiles)
        {
            var cell = Instantiate(cellPrefab, scrollContent);
            if (cell == null)
            {
                continue;
            }

            cell.Configure(i, profile, (profileImageCell) =>
            {
                // Deselects every cell before selecting the tapped one, so exactly one shows the
                // selection marker.
                foreach (var imageCell in cells)
                {
                    imageCell.Selection.gameObject.SetActive(false);
                }
                profileImageCell.Selection.gameObject.SetActive(true);
                
                // Stores the colour at the tapped cell's Position together with the cell's
                // identifier.
                PlayerManager.Instance.ProfilePicture = new ProfilePicture(panelColours[profileImageCell.Position], profileImageCell.ProfileData.identifier);
            });

            cell.UpdateFrameWithColour(LoadMaterial(panelColours[i]));

            cells.Add(cell);
            i++;
        }

        if (cells.Count > 0)
        {
            // A player with no picture yet starts on the first stock cat; an earlier choice is kept
            // until a cell is tapped.
            if (PlayerManager.Instance.ProfilePicture == null)
            {
                cells[0].OnSelect();
            }
        }
    }

    private Material LoadMaterial(string colour)
    {
        // A null or empty colour falls back to light grey. Otherwise the name is appended, so
        // "Blue" loads "Materials/ProfilePicture/ProfilePictureBlue".
        if (string.IsNullOrEmpty(colour))
            return Resources.Load<Material>("Materials/ProfilePicture/ProfilePictureLightGray");
        else
            return Resources.Load<Material>("Materials/ProfilePicture/ProfilePicture" + colour);
    }

    #endregion

    #region Cat Populator

    private bool AllowedRarityForRareCats(KittyController.Rarity rarity)
    {
        // The rare pool is every rarity except Common, Hero and KittyAdventures.
        return rarity != KittyController.Rarity.Common &&
               rarity != KittyController.Rarity.Hero &&
               rarity != KittyController.Rarity.KittyAdventures;
    }

    private void PopulateProfiles(int rowCount = 4)
    {
        // Cap on entries. With rowCount 4, the 4 stock cats, up to 4 rare cats and the common
        // top-up reach at most 12.
        const int ProfileAllowance = 12;
        Profiles.Clear();
        
        // Stock profiles
        Profiles.Add(new ProfileData(PlayerKitties.Instance.JudeIdentifier));
        Profiles.Add(new ProfileData(PlayerKitties.Instance.BootsIdentifier));
        Profiles.Add(new ProfileData(PlayerKitties.Instance.CustardIdentifier));
        Profiles.Add(new ProfileData(PlayerKitties.Instance.TacoIdentifier));

        // Rare profiles
        var tempRareList = PlayerKitties.Instance.CatCollection.Where(x => AllowedRarityForRareCats(x.rarity)).ToList();
        tempRareList.Shuffle();

        // Common cats make up any rare shortfall. With 1 rare cat and rowCount 4, numToUse is 4 +
        // 3 = 7, giving 4 + 1 + 7 = 12 when enough common cats exist.
        var numToUse = rowCount;
        if (tempRareList.Count < rowCount)
        {
            numToUse += rowCount - tempRareList.Count;
        }
        
        // Common profiles
        var tempCommonList = PlayerKitties.Instance.CatCollection.Where(x => x.rarity == KittyController.Rarity.Common).ToList();
        tempCommonList.Shuffle();

        // Min guards short lists; taking the first entries after Shuffle picks a different set
        // each show.
        for (var i = 0; i < Mathf.Min(rowCount, tempRareList.Count); ++i)
        {
            Profiles.Add(new ProfileData(tempRareList[i].catId));
        }
        
        for (var i = 0; i < Mathf.Min(numToUse, tempCommonList.Count); ++i)
        {
            Profiles.Add(new ProfileData(tempCommonList[i].catId));
        }
        
        // Facebook profile (if available)
        if (FacebookManager.Instance != null && FacebookManager.Instance.IsLoggedIn)
        {
            if (FacebookManager.HasProfilePictureTexture)
            {
                // At the cap, Facebook replaces the last entry added instead of making a
                // thirteenth; below the cap it is appended.
                if (Profiles.Count == ProfileAllowance)
                {
                    Profiles[Profiles.Count - 1] = new ProfileData("FB", ProfileData.ProfileDataType.Facebook);
                }
                else
                {
                    Profiles.Add(new ProfileData("FB", ProfileData.ProfileDataType.Facebook));
                }
            }
            else
            {
                Debug.Log("FacebookManager.Instance.ProfilePicture is Null. Consider refreshing API calls. Confirm permissions are correct.");
            }
        }
    }
    #endregion

    public override void OnBackPressed() { }
}
