/*
 * A UI Button subclass that adds no members of its own.
 */
using UnityEngine;

public class ButtonUpgrade : UnityEngine.UI.Button
{
   
	
}
