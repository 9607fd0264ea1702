/*
 * Holds references to a username label and a position label for a leaderboard row.
 */
using UnityEngine;
using TMPro;

public class LeaderboardCell : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI username;

    [SerializeField]
    private TextMeshProUGUI position;

    public void ConfigureCell()
    {

    }
}
