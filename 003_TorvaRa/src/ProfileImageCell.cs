/*
 * Shows a profile avatar. Configure stores the callback, data and position, then resolves the cat
 * for non-Facebook profiles: hero cats through KittyManager, all others through PlayerKitties. It
 * then loads the sprite. SetSprite returns whatever the chosen load reports. Facebook profiles
 * load through FacebookManager and fall back to a transparent sprite when no manager instance
 * exists. Selecting the cell passes the cell itself to the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;
using ProfileDataType = ProfileData.ProfileDataType;

public class ProfileImageCell : MonoBehaviour
{
    public delegate void SelectionDelegate(ProfileImageCell cell);

    // checking if profile uses facebook as identifier in place of a cat ID
    private const string FACEBOOK_IDENTIFIER = "FB";

    public SelectionDelegate selectionDelegate;

    [SerializeField]
    private Image selection;

    public Image Selection
    {
        get { return selection; }
    }

    [SerializeField]
    private Image frame;

    public Image Frame
    {
        get { return frame; }
    }

    [SerializeField]
    private ManagedImage catImage;

    public CustomKittyAttributes Kitty { get; private set; }

    public int Position { get; private set; }

    public ProfileData ProfileData { get; private set; }

    /// <summary>
    /// For Facebook profiles Kitty is not assigned here, so it keeps any earlier value.
    /// </summary>
    public void Configure(int position, ProfileData profileData, SelectionDelegate selectionDelegate = null)
    {
        this.selectionDelegate = selectionDelegate;
        ProfileData = profileData;
        this.Position = position;

        if (profileData.profileDataType != ProfileDataType.Facebook)
        {
            if (PlayerKitties.Instance.IsHeroCat(profileData.identifier))
            {
                Kitty = KittyManager.Instance.GetKittyItem(profileData.identifier).Attributes;
            }
            else
            {
                Kitty = PlayerKitties.Instance.GetCat(profileData.identifier);
            }
        }

        SetSprite(profileData);
    }

    /// <summary>
    /// preserveAspect is applied before branching, so it holds for every path, including the
    /// transparent fallback.
    /// </summary>
    public bool SetSprite(ProfileData profile, bool preserveAspect = true)
    {
        catImage.preserveAspect = preserveAspect;
        if (profile.profileDataType == ProfileDataType.Facebook)
        {
            if (FacebookManager.Instance != null)
            {
                return FacebookManager.Instance.ConfigureForProfilePicture(catImage, SpriteManager.TransparentSprite);
            }
        }
        else
        {
            // Draws the Kitty resolved by Configure rather than anything read from the profile
            // argument, so a different non-Facebook profile passed here still shows the configured
            // cat.
            return catImage.SetSprite(ManagedSprite.GetParameterWrapper(Kitty, true, SpriteManager.TransparentSprite));
        }
        // Reached only for a Facebook profile when no FacebookManager instance exists.
        return catImage.SetSprite(SpriteManager.TransparentSprite);
    }

    public void UpdateFrameWithColour(Material material)
    {
        frame.material = material;
    }

    public void OnSelect()
    {
        if (selectionDelegate != null)
        {
            selectionDelegate(this);
        }
    }

    private void OnDestroy()
    {
        selectionDelegate = null;
    }
}
