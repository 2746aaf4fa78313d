// Stand-in for the UniParse library (a Parse REST client) over the UniWeb stand-in: the server is
// ParseURL of the settings data file (Assets/Resources/ServerSettings.json). Callbacks run in a
// later frame, after the call has returned.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ParseClass
{
    public static readonly ParseClass files = new ParseClass("/files");

    readonly string path;

    public ParseClass(string path)
    {
        this.path = path;
    }

    internal static string BaseURL
    {
        get { return (string)JObject.Parse(((TextAsset)Resources.Load("ServerSettings")).text)["ParseURL"]; }
    }

    internal string URL { get { return BaseURL + path; } }

    public ParseInstance New()
    {
        return new ParseInstance(this);
    }

    public ParseInstance Get(string objectId, Action callback)
    {
        var instance = new ParseInstance(this);
        ParseInstance.Send("GET", URL + "/" + objectId, null, answer =>
        {
            instance.Merge((JObject)answer);
            callback();
        });
        return instance;
    }

    /// <summary>The documents whose keys all equal the filter's.</summary>
    public ParseInstanceCollection List(string whereJson, Action callback)
    {
        return ListAction("where=" + Uri.EscapeDataString(whereJson), callback);
    }

    /// <summary>The documents that the query ("key=value") answers.</summary>
    public ParseInstanceCollection ListAction(string query, Action callback)
    {
        int split = query.IndexOf('=');
        string encoded = split < 0 ? query : query.Substring(0, split + 1) + Uri.EscapeDataString(Uri.UnescapeDataString(query.Substring(split + 1)));
        var collection = new ParseInstanceCollection();
        ParseInstance.Send("GET", URL + "?" + encoded, null, answer =>
        {
            foreach (JObject item in (JArray)answer["results"])
            {
                var instance = new ParseInstance(this);
                instance.Merge(item);
                collection.items.Add(instance);
            }
            callback();
        });
        return collection;
    }
}

public class ParseInstanceCollection
{
    public List<ParseInstance> items = new List<ParseInstance>();
}

public class ParseInstance
{
    readonly ParseClass parseClass;
    public Hashtable json = new Hashtable();
    byte[] fileBytes;
    string fileName;

    public string uri { get; private set; }

    internal ParseInstance(ParseClass parseClass)
    {
        this.parseClass = parseClass;
    }

    public string objectId { get { return json["objectId"] as string; } }
    public string updatedAt { get { return json["updatedAt"] as string; } }

    /// <summary>Sets a key; on a file, the file's name and its bytes.</summary>
    public void Set(string key, object value)
    {
        var bytes = value as byte[];
        if (bytes != null && parseClass == ParseClass.files)
        {
            fileName = key;
            fileBytes = bytes;
            return;
        }
        json[key] = value;
    }

    public T Get<T>(string key)
    {
        return json[key] == null ? default(T) : JToken.FromObject(json[key]).ToObject<T>();
    }

    public void Create(Action callback)
    {
        if (fileBytes != null)
        {
            Send("POST", parseClass.URL + "/" + Uri.EscapeDataString(fileName), fileBytes, answer =>
            {
                uri = (string)answer["url"];
                callback();
            });
            return;
        }
        Send("POST", parseClass.URL, Body(), answer =>
        {
            Merge((JObject)answer);
            callback();
        });
    }

    public void Update(Action callback)
    {
        Send("PUT", parseClass.URL + "/" + objectId, Body(), answer =>
        {
            Merge((JObject)answer);
            callback();
        });
    }

    public void Delete()
    {
        Send("DELETE", parseClass.URL + "/" + objectId, null, answer => { });
    }

    byte[] Body()
    {
        var fields = json.Cast<DictionaryEntry>().Where(e => !new[] { "objectId", "createdAt", "updatedAt" }.Contains((string)e.Key))
            .ToDictionary(e => (string)e.Key, e => e.Value);
        return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(fields));
    }

    internal void Merge(JObject answer)
    {
        foreach (var pair in answer)
        {
            json[pair.Key] = pair.Value.ToObject<object>();
        }
    }

    internal static void Send(string method, string url, byte[] body, Action<JToken> onAnswer)
    {
        HTTP.UniWeb.Instance.Send(new HTTP.Request(method, url, body), response =>
        {
            if (response.exception != null || response.status >= 300)
            {
                Debug.LogError("Parse " + method + " " + url + " failed: " + (response.exception != null ? response.exception.Message : response.Text));
                return;
            }
            onAnswer(JsonConvert.DeserializeObject<JToken>(response.Text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }));
        });
    }
}
