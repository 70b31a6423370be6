/*
 * Serializable data classes for JSON. JsonUtility matches public field names to JSON keys exactly,
 * so snake_case fields like license_active and expires_at must match the server's keys.
 * NetworkManager builds requests and reads replies with them.
 */
using System;

[Serializable]
public class AuthRequestData
{
    public string username;
    public string password;
    public string hwid;
}

[Serializable]
public class AuthResponseData
{
    public bool success;
    public string message;
    public bool license_active;
    public string token;
    public string expires_at;
}

[Serializable]
public class CloudSaveRequestData
{
    public string guid;
    public string save_name;
    public string save_data;
    public long last_modified;
}

[Serializable]
public class CloudSaveMeta
{
    public string guid;
    public string save_name;
    public long last_modified;
}

[Serializable]
public class CloudSaveListWrapper
{
    public CloudSaveMeta[] saves;
}
