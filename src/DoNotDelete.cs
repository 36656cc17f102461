/*
 * Unity component whose Start and Update methods are empty.
 */
using UnityEngine;

public class DoNotDelete : MonoBehaviour {
	
	void Start () {
	
	}
	
	void Update () {
	
	}
}
