/*
 * Drives the example scene's TestScript actions against the local backend that each World starts,
 * then checks each result twice: through the lines the script logs and, where data is stored, by
 * asking the backend's HTTP endpoints directly. StoreDocument seeds documents with a plain POST,
 * so the query tests know the exact objectIds to expect. Every test builds its own World, so
 * seeded documents never carry over from one test to the next.
 */
using System.Text;
using UnityEngine;
using Xunit;

public class BackendHarnessTests
{
    /// <summary>
    /// Posts the JSON as a new TestClass document and returns the objectId from the response body.
    /// The .Result calls block, so the document exists before the caller goes on.
    /// </summary>
    static string StoreDocument(World world, string json)
    {
        using var http = new HttpClient();
        var answer = http.PostAsync(world.Url("/parse/classes/TestClass"), new StringContent(json, Encoding.UTF8, "application/json")).Result;
        return (string)Newtonsoft.Json.Linq.JObject.Parse(answer.Content.ReadAsStringAsync().Result)["objectId"];
    }

    [Fact]
    public void CreateAccount_KeepsTheValidatePW_ThenTheCouchbaseTestAnswersItsTimings()
    {
        using var world = new World();
        world.Call("TestScript", "Create Account");
        // The script's requests finish asynchronously, so the host runs for 0.2 seconds to let the
        // responses and their log lines arrive before the asserts.
        world.Seconds(0.2f);
        Assert.Contains(world.Logs, l => l.StartsWith("DeviceId:") && l.Length > "DeviceId:".Length);
        var pw = PlayerPrefs.GetString("ValidatePW", string.Empty);
        Assert.NotEmpty(pw);
        Assert.True(world.Logged("ValidatePW:" + pw));
        // The pattern accepts exactly two numbers inside brackets, each followed by a comma, for
        // example "Returned floats:[0.12,3.4E-05,]".
        Assert.Matches(@"^Returned floats:\[[0-9.E-]+,[0-9.E-]+,\]$", world.Logs.Single(l => l.StartsWith("Returned floats")));
    }

    [Fact]
    public void CreateAccount_WithTheBackendStopped_LogsTheError()
    {
        using var world = new World();
        // With the server stopped, the port accepts no connections, so the request is refused and
        // no DeviceId line may appear.
        world.Server.Stop();
        world.Call("TestScript", "Create Account");
        world.Seconds(0.2f);
        Assert.False(world.Logged("DeviceId:"));
        Assert.Contains(world.Logs, l => l.Contains("refused"));
    }

    [Fact]
    public void ParseCreate_StoresReadsBackAndUpdates_ThenParseDeleteRemovesIt()
    {
        using var world = new World();
        world.Call("TestScript", "ParseCreate");
        world.Seconds(0.3f);
        var id = world.Logs.Single(l => l.StartsWith("New document:")).Substring("New document:".Length);
        Assert.NotEmpty(id);
        // The stored StringValue must be a 36-character lowercase GUID string with hyphens.
        Assert.Matches("^Get document StringValue:[0-9a-f-]{36}$", world.Logs.Single(l => l.StartsWith("Get document")));
        Assert.Matches(@"^updatedAt:\d{4}-\d\d-\d\dT", world.Logs.Single(l => l.StartsWith("updatedAt:")));
        using var http = new HttpClient();
        var guid = world.Logs.Single(l => l.StartsWith("New guid:")).Substring("New guid:".Length);
        // Reads the document straight from the backend, which proves the logged guid was really
        // written and not only echoed.
        Assert.Contains("\"" + guid + "\"", http.GetStringAsync(world.Url("/parse/classes/TestClass/" + id)).Result);

        world.Call("TestScript", "ParseDelete");
        world.Seconds(0.3f);
        // After ParseDelete, a direct GET of the same id must answer 404.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, http.GetAsync(world.Url("/parse/classes/TestClass/" + id)).Result.StatusCode);
    }

    [Fact]
    public void ParseQuery_ListsTheDocumentsEqualToEveryKeyOfTheFilter()
    {
        using var world = new World();
        // Three documents are seeded, and only this first one matches both StringValue and
        // BoolValue. Its extra "Other" key shows that fields outside the filter don't block a
        // match, while the other two documents each differ on one filtered key.
        var match = StoreDocument(world, "{\"StringValue\":\"3022c390-ea27-4224-9cc9-58ef4318a2ea\",\"BoolValue\":true,\"Other\":1}");
        StoreDocument(world, "{\"StringValue\":\"3022c390-ea27-4224-9cc9-58ef4318a2ea\",\"BoolValue\":false}");
        StoreDocument(world, "{\"StringValue\":\"else\",\"BoolValue\":true}");
        world.Call("TestScript", "ParseQuery");
        world.Seconds(0.2f);
        Assert.True(world.Logged("Get query all"));
        Assert.Equal(new[] { "objectId:" + match + " StringValue:3022c390-ea27-4224-9cc9-58ef4318a2ea" }, world.Logs.Where(l => l.StartsWith("objectId:")));
    }

    [Fact]
    public void N1QLQuery_SkipsTheFirstDocumentAndListsAtMostTwo()
    {
        using var world = new World();
        // Four documents, doc0 to doc3, are stored in order. The expected output is doc1 and doc2,
        // which means the query skips one and takes two.
        var ids = Enumerable.Range(0, 4).Select(i => StoreDocument(world, "{\"StringValue\":\"doc" + i + "\"}")).ToList();
        world.Call("TestScript", "N1QL Query");
        world.Seconds(0.2f);
        Assert.Equal(new[] { "ojbectId:" + ids[1] + " StringValue:doc1", "ojbectId:" + ids[2] + " StringValue:doc2" },
            world.Logs.Where(l => l.StartsWith("ojbectId:")));
    }

    [Fact]
    public void ParseFile_UploadsTheZip_WhoseUrlServesItsBytes()
    {
        using var world = new World();
        world.Call("TestScript", "ParseFile");
        world.Seconds(0.2f);
        // The script logs the file's URL, which must start with this World's /parse/files/ prefix.
        var url = world.Logs.Single(l => l.StartsWith(world.Url("/parse/files/")));
        using var http = new HttpClient();
        // Compares the downloaded bytes with the zip copied into this World's data path, byte for
        // byte.
        Assert.Equal(File.ReadAllBytes(Path.Combine(world.DataPath, "PELTARO_Copra/Sample/TestFile.zip")), http.GetByteArrayAsync(url).Result);
    }
}
