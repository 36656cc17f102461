/*
 * Declares a component with no fields or methods of its own.
 */
using UnityEngine;
using iGUI;

public class TextareaClearPlaceholder : MonoBehaviour {

}
