using UnityEngine;
using iGUI;

/// <summary>
/// Has no members and adds no behaviour when attached.
/// </summary>
public class PanelWrapContents : MonoBehaviour {
	

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

	}
}
