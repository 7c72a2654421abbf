// Stand-in for the client API's data classes, with only the members the pages call.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace SmartFoxClientAPI.Data
{
    public class Room(int id, string name, int maxUsers, Dictionary<int, User> users)
    {
        public int GetId() => id;
        public string GetName() => name;
        public int GetUserCount() => users.Count;
        public int GetMaxUsers() => maxUsers;
        public Dictionary<int, User> GetUserList() => users;
    }

    public class User(string name)
    {
        public string GetName() => name;
    }

    public class SFSObject
    {
        internal JsonObject Data = new JsonObject();

        public void Put(string key, string value) => Data[key] = value;
        public void PutNumber(string key, double value) => Data[key] = value;
        public void PutBool(string key, bool value) => Data[key] = value;
        public string GetString(string key) => (string)Data[key];
        public double GetNumber(string key) => (double)Data[key];
    }
}
