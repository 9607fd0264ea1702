/*
 * Declares static string lists, each created empty: three Pre and three Middle lists split into
 * neutral, male and female, one post list, and four cat lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class NameGenerator : MonoBehaviour
{
    /// <summary>
    /// Static, so every NameGenerator instance shares the same lists.
    /// </summary>
    private static List<string> neutralPre = new List<string>();
    private static List<string> malePre = new List<string>();
    private static List<string> femalePre = new List<string>();

    private static List<string> neutralMiddle = new List<string>();
    private static List<string> maleMiddle = new List<string>();
    private static List<string> femaleMiddle = new List<string>();

    private static List<string> post = new List<string>();


    //cat names
    private static List<string> poshCat = new List<string>();
    private static List<string> dinosaurCat = new List<string>();
    private static List<string> sharkCat = new List<string>();
    private static List<string> donutCat = new List<string>();

}
