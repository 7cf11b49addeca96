/*
 * Keeps a list of graph names as a JSON array in an Sdmt subfolder of the user's application-data
 * folder. Index 0 holds the selected name and the remaining entries are the saved names, so a new
 * file starts as two "Default" entries. Changes go to the in-memory list first. SetSelectedGraph,
 * Remove and Save write the list back to disk, while Add changes memory only. Every method except
 * Add, GetGraphs and Remove catches and logs its own exceptions.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sdmt.Classes
{
    public class JsonDefaultGraphs
    {
        private string JsonPath;

        private List<string> GraphsName { get; set; }

        private string AppFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        private string JsonFile = "DefaultGraphs.json";

        public JsonDefaultGraphs()
        {
            try
            {
                // The Sdmt folder is not created here. If it is missing, writing the new file
                // throws, and the exception is only logged.
                JsonPath = Path.Combine(AppFolder, "Sdmt", "DefaultGraphs.json");
                GraphsName = new List<string>();
                if (File.Exists(JsonPath))
                {
                    string json = File.ReadAllText(JsonPath);
                    // If parsing fails, the list stays empty, and GetSelectedGraph then falls back
                    // to "Default".
                    GraphsName = JsonConvert.DeserializeObject<List<string>>(json);
                }
                else
                {
                    GraphsName = new List<string>() { "Default", "Default" };
                    var newJson = JsonConvert.SerializeObject(GraphsName);
                    File.WriteAllText(JsonPath, newJson);
                }
            }
            catch (Exception e)
            {
                Log.Wl("JsonDefaultGraphs()", e, show: false);
            }
        }

        internal string GetSelectedGraph()
        {
            try
            {
                // Index 0 is the selection. On an empty list, the thrown exception is caught and
                // "Default" is returned.
                return GraphsName[0];
            }
            catch (Exception e)
            {
                Log.Wl("JsonDefaultGraphs.GetSelectedGraph()", e, show: false);
                return "Default";
            }
        }

        internal void SetSelectedGraph(string graphName)
        {
            try
            {
                GraphsName[0] = graphName;
                Save();
            }
            catch (Exception e)
            {
                Log.Wl("JsonDefaultGraphs.SetSelectedGraph()", e, show: false);
            }
        }

        internal void Save(bool add = false)
        {
            try
            {
                // The file is re-read before it is deleted, so with add true the selected name
                // kept on disk is written to index 0.
                var json = new JsonDefaultGraphs();

                if (File.Exists(JsonPath))
                {
                    File.Delete(JsonPath);
                }

                // With add false, the in-memory name at index 0 is written out unchanged.
                if (add)
                {
                    GraphsName[0] = json.GraphsName[0];
                }

                var newJsonDefault = JsonConvert.SerializeObject(GraphsName, Formatting.Indented);
                File.WriteAllText(JsonPath, newJsonDefault);
            }
            catch (Exception e)
            {
                Log.Wl("JsonDefaultGraphs.Save()", e, show: false);
            }
        }

        /// <summary>
        /// Changes memory only; the new name reaches the file only when a later call writes the
        /// list.
        /// </summary>
        public void Add(string graphName)
        {
            GraphsName.Add(graphName);
        }

        public List<string> GetGraphs()
        {
            // Returns a copy without the selected-name slot; the stored list keeps its slot.
            return GraphsName.Skip(1).ToList();
        }

        internal void Remove(string sel)
        {
            // For example, ["B", "A", "B"] with sel "B" becomes ["A", "B"], then ["A"], then
            // ["Default", "A"]. The selection is always reset to "Default" and saved, whichever
            // name was removed. Only the first match is removed.
            GraphsName.RemoveAt(0);
            GraphsName.Remove(sel);
            GraphsName.Insert(0, "Default");
            SetSelectedGraph(GraphsName[0]);
        }
    }
}
