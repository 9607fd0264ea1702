/*
 * Subclass of MKAnalytics that adds no members of its own.
 */
using UnityEngine;

namespace TorvaRa
{
    public class KittyAnalytics : MKAnalytics
    {
    }
}
