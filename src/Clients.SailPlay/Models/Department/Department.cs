/*
 * Shapes of the department list response. DepartmentResponse adds a departments array to the
 * common status content, and each Department carries an id, key, name and a list of named
 * attribute values, all mapped from snake_case JSON names by Newtonsoft.Json.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

using Clients.SailPlay.Base;

namespace Clients.SailPlay.Models.Department
{
    public class Department
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("attributes")]
        public List<DepartmentAttribute> Attributes { get; set; }
    }

    public class DepartmentAttribute
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("attribute_name")]
        public string AttributeName { get; set; }
        [JsonProperty("attribute_value")]
        public string AttributeValue { get; set; }
    }

    public class DepartmentResponse : BaseSailPlayResponceContent
    {
        [JsonProperty("departments")] 
        public List<Department> Departments { get; set; }
    }
}
