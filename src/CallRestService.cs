/*
 * Fetches card data over HTTP when the component starts and parses it into structs with Unity's
 * JsonUtility. Start launches a coroutine that sends a GET request, waits for it, and stops after
 * logging a warning on a network or HTTP error. Otherwise the response is wrapped as the Cards
 * array of an object and parsed into CardGroupInfo. Two fixed JSON strings are then parsed into
 * Test and TestGroup, and their fields are logged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using static MeldaVik.FiendLegion.Configs.Card;

public class CallRestService : MonoBehaviour
{
    public struct CardInfo
    {
   

        public uint Id;

        public string Name;


        public byte CardTypeId;


        public byte RarityId;


        public byte Cost;
    }
    public struct CardGroupInfo
    {
        public string Name;

        public CardInfo[] Cards;
    }

    public struct Test
    {
        public uint Id;
        public string Name;
    }

    public struct TestGroup
    {
        public Test[] Tests;
    }
    // Start is called before the first frame update
    void Start()
    {
       StartCoroutine(GetUnityWebRequest());
    }
    IEnumerator GetUnityWebRequest()
    {
        UnityWebRequest www = UnityWebRequest.Get("http://cards-api.example/api/GetCardData");
        // Yielding suspends the coroutine until the request completes, so the error checks below
        // see the final result.
        yield return  www.SendWebRequest();
        Debug.Log("YIELD IS DUN");
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.LogWarning(www.error);
            yield break;
        }
        else
        {
            Debug.Log("Azure database data: {\"Name\":\"Bob Bobson\",\"Cards\":" + www.downloadHandler.text + "}");
         
        }

        // JsonUtility cannot parse a top-level array, so the body is placed as the value of a
        // Cards key, matching CardGroupInfo's field name.
        CardGroupInfo cardgroup = JsonUtility.FromJson<CardGroupInfo>("{\"Name\":\"Bob Bobson\",\"Cards\":" + www.downloadHandler.text + "}");
        Debug.Log(cardgroup.Name);
        Debug.Log(cardgroup.Cards);


        string json = "{\"Name\":\"Rick Rickson\",\"Id\":20}";
        Test test = JsonUtility.FromJson<Test>(json);
       
         Debug.LogWarning(json);
        Debug.Log(test.Name);
        Debug.Log(test.Id);

        string json2 = "{\"Tests\":[{\"Name\":\"Bob Bobson\",\"Id\":20},{\"Name\":\"Fred Fredson\",\"Id\":19}]}";
        TestGroup test2 = JsonUtility.FromJson<TestGroup>(json2);
        Debug.LogWarning(json2);
        Debug.Log(test2.Tests);

    }
}
