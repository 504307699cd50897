/*
 * Declares an empty class with no members or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Content.Scritps
{
    public class PlayerPrefsUtil
    {


    }
}
