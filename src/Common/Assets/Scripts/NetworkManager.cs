/*
 * Declares a scene singleton for NetworkManager with no members of its own.
 */
using UnityEngine;

public class NetworkManager : SceneSingleton<NetworkManager> {

}
