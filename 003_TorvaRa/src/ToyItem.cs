/*
 * Toy asset with an ID, a name and an image. The display name is translated from the term
 * Toys/<toyId>/Name, so it depends on the ID rather than toyName.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Toy Item.asset", menuName = "KittyKeeper/ToyItems/Toy")]
public class ToyItem : ScriptableObject
{
    [SerializeField]
    private string toyId;
    [SerializeField]
    private string toyName;
    [SerializeField]
    private Sprite image;
    
    public string ToyId 
    {
    	get
    	{
    		return toyId;
    	}
    }
    public string NameTerm => string.Format("Toys/{0}/Name", toyId);
    public string Name => Translation.Get(NameTerm);

    public Sprite Image
    {
        get { return image; }
    }
}
