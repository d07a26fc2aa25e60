/*
 * Reports a pet action to a remote service: PetTheDeer serialises the externalId, a fixed game
 * version and the current village from the Globals singleton to JSON, sends it by HTTP PUT, and
 * logs the response or error on completion.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;
using UnityEngine.Networking;

public class PetPointManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void PetTheDeer() {
        var toJson = new PetData() { externalId = Globals.Instance.externalId, gameversion = "5.0", village = Globals.Instance.currentVillage };

        var json = JsonUtility.ToJson(toJson);

        UnityWebRequest webRequest = UnityWebRequest.Put(Globals.Instance.HENS_URL + "/events/coupe-crushrun/pet", json);
        webRequest.SetRequestHeader("Content-Type", "application/json");
        UnityWebRequestAsyncOperation operation = webRequest.SendWebRequest();

        // The request is disposed only in this callback, after its result and download text are
        // read.
        operation.completed += _ => {
            if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError) {
                Debug.LogError(webRequest.error);
            }
            else {
                Debug.Log("received: " + webRequest.downloadHandler.text);
            }
            webRequest.Dispose();
        };

    }
}
