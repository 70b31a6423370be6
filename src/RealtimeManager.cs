using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using NativeWebSocket;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class ObjectUpdateMessage
{
    public string objectId;
    public string type;
    public float[] position;
    public float[] rotation;
    public float[] scale;
    public float[] color;
    public string textData;
    public string jsonPayload;
}

public class RealtimeManager : MonoBehaviour
{
    public static RealtimeManager Instance;

    public GameObject polePrefab;

    private WebSocket websocket;
    [SerializeField] private string serverUrl = "wss://api.board-live.example/ws";

    private string _currentSessionGUID;
    private bool _isReconnecting = false;
    private const int MAX_RETRIES = 20;

    private void Awake()
    {
        // Singleton Pattern: Es darf nur eine Instanz existieren
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
#if !UNITY_WEBGL || UNITY_EDITOR
        if (websocket != null) websocket.DispatchMessageQueue();
#endif
    }

    public async void ConnectToSession(string sessionGUID)
    {
        _currentSessionGUID = sessionGUID;
        string authToken = NetworkManager.Instance.CurrentAuthToken;

        if (string.IsNullOrEmpty(authToken))
        {
            Debug.LogError("Kein Auth-Token vorhanden! Multiplayer nicht möglich.");
            return;
        }

        string url = $"{serverUrl}/{sessionGUID}?token={authToken}";

        // Eine vorige Verbindung (Reconnect-Versuch oder anderer Raum) schließen, damit nur eine offen bleibt
        if (websocket != null) _ = websocket.Close();
        WebSocket socket = websocket = new WebSocket(url);

        websocket.OnOpen += () =>
        {
            _isReconnecting = false;
            Debug.Log("Verbindung hergestellt!");

            if (!NetworkManager.Instance.IsHost)
            {
                Debug.Log("Sende Anfrage nach Brett-Status...");
                ObjectUpdateMessage reqMsg = new ObjectUpdateMessage();
                reqMsg.type = "request_state";
                SendAction(JsonUtility.ToJson(reqMsg));
            }
        };

        websocket.OnError += (e) => Debug.LogError("Live-Server Fehler: " + e);
        websocket.OnClose += (e) =>
        {
            Debug.Log("Verbindung verloren: " + e);

            // Nur die aktuelle Verbindung: eine gewollt getrennte oder ersetzte startet keinen Reconnect
            if (!_isReconnecting && websocket == socket)
            {
                StartCoroutine(TryReconnect());
            }
        };

        websocket.OnMessage += (bytes) =>
        {

            var message = Encoding.UTF8.GetString(bytes);
            Debug.Log("Nachricht vom Server: " + message);
            HandleMessage(message);
        };

        await websocket.Connect();
    }

    private void HandleMessage(string json)
    {
        ObjectUpdateMessage data = JsonUtility.FromJson<ObjectUpdateMessage>(json);
        BoardObjectController controller = FindObjectOfType<BoardObjectController>();

        if (controller == null) return;

        if (data.type == "spawn")
        {
            GameObject existing = controller.GetObjectById(data.objectId);
            if (existing != null)
            {
                return;
            }

            BoardObjectData boardObjData = JsonUtility.FromJson<BoardObjectData>(data.jsonPayload);

            if (controller == null) controller = FindObjectOfType<BoardObjectController>();

            if (controller.GetObjectById(boardObjData.objectId) != null) return;

            ObjectDatabase db = FindObjectOfType<ObjectDatabase>();
            if (db == null) return;

            GameObject prefab = db.GetPrefabById(boardObjData.prefabId);

            if (prefab != null)
            {
                GameObject newObj = Instantiate(prefab, boardObjData.position, boardObjData.rotation);
                newObj.transform.localScale = boardObjData.scale;
                // Data Komponente anhängen
                BoardObject boardObj = newObj.AddComponent<BoardObject>();
                boardObj.Data = boardObjData;

                if (newObj.GetComponent<Selectable>() == null)
                {
                    newObj.AddComponent<Selectable>();
                }
                newObj.layer = LayerMask.NameToLayer("Figures");
                newObj.name = boardObjData.objectName;
                TextMeshProUGUI txt = newObj.GetComponentInChildren<TextMeshProUGUI>(true);
                if (txt != null) txt.text = boardObjData.objectName;

                foreach (var coloredTag in newObj.GetComponentsInChildren<ColoredTag>())
                {
                    var rend = coloredTag.GetComponent<Renderer>();
                    if (rend != null)
                    {
                        rend.material.color = boardObjData.color;
                    }
                }

                ProceduralRope rope = newObj.GetComponent<ProceduralRope>();
                if (rope != null && boardObjData.ropePoints != null && boardObjData.ropePoints.Count > 0)
                {
                    rope.UpdatePoints(boardObjData.ropePoints);

                    if (polePrefab != null)
                    {
                        foreach (var p in boardObjData.ropePoints)
                        {
                            Vector3 polePos = newObj.transform.TransformPoint(p - new Vector3(0f, 1.05f, 0f));
                            GameObject pole = Instantiate(polePrefab, polePos, Quaternion.identity);
                            pole.transform.SetParent(newObj.transform);
                        }
                    }
                }

                controller.RegisterObject(newObj, boardObjData);

            }
            else
            {
                Debug.LogError($"Prefab nicht gefunden für ID: '{boardObjData.prefabId}'");
            }

            return;
        }
        // CLEAR BOARD -> Client soll alles löschen
        else if (data.type == "clear_board")
        {
            SelectionManager selMgr = FindObjectOfType<SelectionManager>();
            if (selMgr != null) selMgr.DeselectObject();
            controller.ClearAll();
            return;
        }
        // REQUEST STATE -> Host soll senden was da ist
        else if (data.type == "request_state")
        {
            if (NetworkManager.Instance.IsHost)
            {
                var allObjects = controller.GetAllBoardObjects();

                foreach (var obj in allObjects)
                {
                    obj.Data.position = obj.transform.position;
                    obj.Data.rotation = obj.transform.rotation;
                    obj.Data.scale = obj.transform.localScale;

                    string objJson = JsonUtility.ToJson(obj.Data);
                    SendSpawnUpdate(objJson);
                }
            }
        }
        else if (data.type == "room_closed") // Host leaves
        {
            Debug.Log("Der Host hat den Raum geschlossen.");
            Disconnect(); // WebSocket schließen
            SceneManager.LoadScene("MainMenu");
        }

        GameObject targetObj = controller.GetObjectById(data.objectId);

        if (targetObj != null)
        {
            // Prüfen ob Interpolator da ist
            NetworkInterpolator netInter = targetObj.GetComponent<NetworkInterpolator>();

            if (data.type == "move")
            {
                if (data.position == null || data.position.Length < 3) return;
                Vector3 pos = new Vector3(data.position[0], data.position[1], data.position[2]);
                if (netInter != null)
                    netInter.SetTargetTransform(pos, netInter.TargetRotation, netInter.TargetScale);
                else
                    targetObj.transform.position = pos;
            }
            else if (data.type == "rotate")
            {
                if (data.rotation == null || data.rotation.Length < 3) return;
                Quaternion rot = Quaternion.Euler(data.rotation[0], data.rotation[1], data.rotation[2]);
                if (netInter != null)
                    netInter.SetTargetTransform(netInter.TargetPosition, rot, netInter.TargetScale);
                else
                    targetObj.transform.rotation = rot;
            }
            else if (data.type == "scale")
            {
                if (data.scale == null || data.scale.Length < 3) return;
                Vector3 sc = new Vector3(data.scale[0], data.scale[1], data.scale[2]);
                if (netInter != null)
                    netInter.SetTargetTransform(netInter.TargetPosition, netInter.TargetRotation, sc);
                else
                    targetObj.transform.localScale = sc;
            }

            else if (data.type == "delete")
            {
                SelectionManager selMgr = FindObjectOfType<SelectionManager>();
                if (selMgr != null && selMgr.SelectedObject == targetObj)
                {
                    selMgr.DeselectObject();
                }

                controller.UnregisterObject(data.objectId);
                Destroy(targetObj);
            }

            else if (data.type == "color")
            {
                if (data.color == null || data.color.Length < 4) return;
                Color newColor = new Color(data.color[0], data.color[1], data.color[2], data.color[3]);

                BoardObject bObj = targetObj.GetComponent<BoardObject>();
                if (bObj != null) bObj.Data.color = newColor;

                foreach (var tag in targetObj.GetComponentsInChildren<ColoredTag>())
                {
                    var rend = tag.GetComponent<Renderer>();
                    rend.material.color = newColor;
                }
            }
            else if (data.type == "name")
            {
                BoardObject bObj = targetObj.GetComponent<BoardObject>();
                if (bObj != null) bObj.Data.objectName = data.textData;

                targetObj.name = data.textData;
                TextMeshProUGUI txt = targetObj.GetComponentInChildren<TextMeshProUGUI>(true);
                if (txt != null) txt.text = data.textData;
            }
        }
    }

    public async void SendAction(string jsonAction)
    {
        if (websocket != null && websocket.State == WebSocketState.Open)
        {
            await websocket.SendText(jsonAction);
        }
    }

    private async void OnApplicationQuit()
    {
        if (websocket != null)
        {
            WebSocket socket = websocket;
            websocket = null; // beim Beenden keinen Reconnect
            await socket.Close();
        }
    }

    public void SendObjectUpdate(GameObject obj, string type)
    {
        BoardObject boardObj = obj.GetComponent<BoardObject>();
        if (boardObj == null) return;

        ObjectUpdateMessage msg = new ObjectUpdateMessage();

        msg.objectId = boardObj.Data.objectId;

        msg.type = type;
        msg.position = new float[] { obj.transform.position.x, obj.transform.position.y, obj.transform.position.z };
        msg.rotation = new float[] { obj.transform.rotation.eulerAngles.x, obj.transform.rotation.eulerAngles.y, obj.transform.rotation.eulerAngles.z };
        msg.scale = new float[] { obj.transform.localScale.x, obj.transform.localScale.y, obj.transform.localScale.z };

        string json = JsonUtility.ToJson(msg);
        SendAction(json);
    }

    public void SendColorUpdate(GameObject obj, Color col)
    {
        BoardObject boardObj = obj.GetComponent<BoardObject>();
        if (boardObj == null) return;

        ObjectUpdateMessage msg = new ObjectUpdateMessage();
        msg.objectId = boardObj.Data.objectId;

        msg.type = "color";
        msg.color = new float[] { col.r, col.g, col.b, col.a };

        SendAction(JsonUtility.ToJson(msg));
    }

    public void SendNameUpdate(GameObject obj, string name)
    {
        BoardObject boardObj = obj.GetComponent<BoardObject>();
        if (boardObj == null) return;

        ObjectUpdateMessage msg = new ObjectUpdateMessage();
        msg.objectId = boardObj.Data.objectId;

        msg.type = "name";
        msg.textData = name;

        SendAction(JsonUtility.ToJson(msg));
    }

    public void SendSpawnUpdate(string objectDataJson)
    {
        ObjectUpdateMessage msg = new ObjectUpdateMessage();
        msg.type = "spawn";
        msg.jsonPayload = objectDataJson;
        SendAction(JsonUtility.ToJson(msg));
    }

    // Befehl zum Löschen des gesamten Bretts
    public void SendClearBoard()
    {
        ObjectUpdateMessage msg = new ObjectUpdateMessage();
        msg.type = "clear_board";
        string json = JsonUtility.ToJson(msg);
        SendAction(json);
    }
    public async void Disconnect()
    {
        if (websocket != null && websocket.State == WebSocketState.Open)
        {
            WebSocket socket = websocket;
            websocket = null; // gewollt getrennt: OnClose startet keinen Reconnect
            await socket.Close();
            Debug.Log("Verbindung getrennt.");
        }
    }

    private IEnumerator TryReconnect()
    {
        _isReconnecting = true;

        for (int attempts = 0; attempts < MAX_RETRIES && _isReconnecting; attempts++)
        {
            yield return new WaitForSeconds(2f);
            if (!_isReconnecting) break;
            Debug.Log($"Versuche Reconnect... ({attempts + 1}/{MAX_RETRIES})");
            ConnectToSession(_currentSessionGUID);
        }
        if (_isReconnecting)
        {
            Debug.LogError("Verbindung endgültig verloren.");
        }
    }

    public void SendRoomClosed()
    {
        if (websocket != null && websocket.State == WebSocketState.Open)
        {
            ObjectUpdateMessage msg = new ObjectUpdateMessage();
            msg.type = "room_closed";
            string json = JsonUtility.ToJson(msg);
            SendAction(json);
        }
    }
}
