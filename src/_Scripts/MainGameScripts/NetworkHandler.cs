/*
 * Holds HTTP method names as string constants on a MonoBehaviour.
 */
using UnityEngine;

public class NetworkHandler : MonoBehaviour
{
	public const string HTTP_METHOD_GET = "GET", HTTP_METHOD_POST = "POST", HTTP_METHOD_JSON = "JSON";
}
