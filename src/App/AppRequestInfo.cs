/*
 * Builds a request record from a deserialized JSON object by reading its "id" and the "name"
 * inside its "from" object; a missing key throws on the dictionary indexer.
 */
using System.Collections.Generic;

namespace App
{
    public class AppRequestInfo
    {
        public string id;
        public string fromName;
    
        public AppRequestInfo(object jsonObj)
        {
            var jsonDict = jsonObj as Dictionary<string, object>;
            this.id = jsonDict["id"] as string;
            var fromObj = jsonDict["from"] as Dictionary<string,object>;
            this.fromName = fromObj["name"] as string;
        }

    }
}
