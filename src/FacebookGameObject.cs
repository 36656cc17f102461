/*
 * A Unity behaviour whose Start and Update hooks both do nothing.
 */
using UnityEngine;

public class FacebookGameObject : MonoBehaviour
{
	void Start()
	{
	}
	
	void Update()
	{
	}
}
