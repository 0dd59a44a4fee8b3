using UnityEngine;
using P31;
using P31RestKit;

public class NetworkManager : SceneSingleton<NetworkManager> {

}
