/*
 * Component with a public PlayGiftBoxRattle method whose body is empty.
 */
using UnityEngine;

public class PlayGiftBoxRattleCatcher : MonoBehaviour
{
	public void PlayGiftBoxRattle()
	{
	}	
}
