/*
 * Declares a plain class with no fields or methods; it is not a MonoBehaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStarCounter
{	
}
