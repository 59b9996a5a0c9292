/*
 * Declares two camera kinds, Fps and Tps, with enum values 0 and 1.
 */
using UnityEngine;

namespace HotFix_Project.Controller
{
    public enum ECameraType
    {
        Fps,
        Tps,
    }
}
