/*
 * Provides one shared loading overlay. The component stores itself as the instance in Start and
 * hides, and static show and hide toggle its container. IsVisible, show and hide all dereference
 * that instance, so Start must have run first.
 */
using UnityEngine;
using iGUI;

public class LoadingIndicator : MonoBehaviour 
{
	private static LoadingIndicator instance = null;
	public iGUILoadingIndicator loadingIndicator;
	public iGUIContainer container;

	public static bool IsVisible { get { return instance.container.enabled; }}

	public void Start()
	{
		instance = this;
		hide();
	}

	public static void show( string loadingMessage = "" )
	{
		instance.loadingIndicator.layer = 1000;
		instance.loadingIndicator.label.text = loadingMessage;
		instance.loadingIndicator.labelStyle.alignment = TextAnchor.MiddleCenter;
		instance.container.enabled = true;
	}

	public static void hide()
	{
		instance.container.enabled = false;
	}
}
