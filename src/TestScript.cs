/*
 * Editor test harness in which each ContextMenu entry exercises one backend call and logs the
 * result. Account creation chains into a second protocol call on success. The Parse entries
 * create, fetch, update, delete, filter, upload and query documents under one collection path.
 * ParseCreate stores the new document id in objectId, which ParseDelete needs, and ParseFile keeps
 * the file instance in fileitem so its callback can log the uri.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PELTARO;
using System;
using TcpCommunication.Protobuf;

public class TestScript : MonoBehaviour
{
	private ParseInstance fileitem = null;
	private string objectId = string.Empty;

	public TestScript()
	{

	}

	void Start ()
	{
	}

	void Update ()
	{

	}

	[ContextMenu("Create Account")]
	private void CreateAccount()
	{
		// CreateAccountCallback receives the result string, and only "success" continues to the
		// next call.
		SingletonClass<CommonBaseProtocol>.instance.AutoCreateAccount("Copra Test","coconut",SingletonClass<ProtocolHelper>.instance.GetLocalOffset(DateTime.Now), CreateAccountCallback, this);
	}

	private void CreateAccountCallback(string result,_accountDBTable_ table)
	{
		if (result == "success")
		{
			Debug.Log("DeviceId:" + table.AccountId);
			var validatePW = PlayerPrefs.GetString("ValidatePW", string.Empty);
			Debug.Log("ValidatePW:" + validatePW);
			// Runs only after the account exists, and reuses its AccountId and the returned table.
			SingletonClass<CommonBaseProtocol>.instance.CouchbaseTest(table.AccountId, table, CouchBaseTestCallback, this);
		}
		else
		{
			Debug.Log(result);
		}
	}

	private void CouchBaseTestCallback(string result, List<float> floatlist)
	{
		if (result == "success")
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("Returned floats:[");
			foreach(float f in floatlist)
			{
				// Every value gets a trailing comma, so the list 1, 2 logs as "Returned
				// floats:[1,2,]".
				sb.Append(f + ",");
			}
			sb.Append("]");
			Debug.Log(sb.ToString());
		}
		else
		{
			Debug.Log(result);
		}
	}

    
	void callback()
    {
		// fileitem stays null until ParseFile runs, and uri is checked as well before logging.
		if(fileitem != null && fileitem.uri != null)
        {
			Debug.Log(fileitem.uri);
        }
    }

	[ContextMenu ("ParseCreate")]
	void ParseCreate()
	{
		ParseClass pc = new ParseClass ("/classes/TestClass");
		ParseInstance pi = pc.New ();

        pi.Set("StringValue", Guid.NewGuid().ToString());
        pi.Set("BoolValue", true);
		pi.Create (delegate {

			// objectId is read from the created instance's json, and the follow-up fetch runs only
			// when it is non-empty.
			objectId = (string)pi.json["objectId"];
			Debug.Log("New document:"+objectId);
			if(!string.IsNullOrEmpty(objectId))
			{
				ParseInstance getInst = null;
				// getInst is assigned from Get's return value and read inside the callback, so
				// this relies on the callback running after Get returns.
				getInst = pc.Get(objectId, delegate{
					Debug.Log("Get document StringValue:"+getInst.Get<string>("StringValue"));
					// Pauses the thread running this callback for one second before the value is
					// changed.
					System.Threading.Thread.Sleep(1000);
					var newguid = Guid.NewGuid().ToString();
					getInst.Set("StringValue", newguid);
					getInst.Set("NewValue", 0.01f);
					getInst.Update(delegate {
						Debug.Log("New guid:" + newguid);
						Debug.Log("updatedAt:" + getInst.updatedAt);
                    });
				});
			}
		});
	}
    
    [ContextMenu("ParseDelete")]
    void ParseDelete()
    {
        // Does nothing unless ParseCreate has set objectId earlier in this session.
        if(!string.IsNullOrEmpty(objectId))
        {
            ParseClass pc = new ParseClass("/classes/TestClass");
            ParseInstance getInstance = null;
            getInstance = pc.Get(objectId, delegate {
                getInstance.Delete();
            });
        }
    }

    [ContextMenu("ParseQuery")]
    void ParseQuery()
    {
        ParseClass pc = new ParseClass("/classes/TestClass");
        ParseInstanceCollection pic = null;
        Hashtable orderFilter = new Hashtable();
        orderFilter.Add("BoolValue", true);
        // Filters on a fixed StringValue, while ParseCreate writes a new random GUID each time, so
        // a newly created document is not matched.
        orderFilter.Add("StringValue", "3022c390-ea27-4224-9cc9-58ef4318a2ea");
        pic = pc.List(Newtonsoft.Json.JsonConvert.SerializeObject(orderFilter), delegate()
        {
            Debug.Log("Get query all");
            foreach (ParseInstance pi in pic.items)
            {
                Debug.Log("objectId:" + pi.objectId + " StringValue:" + pi.Get<string>("StringValue"));
            }
        });
    }

    [ContextMenu("ParseFile")]
    void ParseFile()
    {
        fileitem = ParseClass.files.New();
        // ReadAllBytes throws if this file is missing under the project's data path.
        string path = Application.dataPath + "/PELTARO_Copra/Sample/TestFile.zip";
        fileitem.Set("TestFile.zip", System.IO.File.ReadAllBytes(path));
        fileitem.Create(callback);
    }

    [ContextMenu("N1QL Query")]
    private void N1QLQuery()
    {
        ParseClass pc = new ParseClass("/classes/TestClass");
        ParseInstanceCollection pic = null;
        // The query string keeps its n1ql= prefix. LIMIT 2 OFFSET 1 skips the first row and
        // returns at most two.
        string n1ql = "n1ql=SELECT * FROM `TestClass` LIMIT 2 OFFSET 1";
        pic = pc.ListAction(n1ql, delegate () {
            Debug.Log("Get N1QL query");
            foreach (ParseInstance pi in pic.items)
            {
                Debug.Log("ojbectId:" + pi.objectId + " StringValue:" + pi.Get<string>("StringValue"));
            }
        });
    }

}
