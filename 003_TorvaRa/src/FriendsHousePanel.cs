/*
 * Return-home button handler that loads the Home scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FriendsHousePanel : Panel
{
    public void ReturnHomePressed()
    {
        SceneManager.LoadScene(Utils.Scenes.Home);
    }
}
