/*
 * Holds a table name, a unique id and a typed data payload together.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalreMex {
    public class DynamicObject<T> {
        public string tablename { get; set; }
        public string uniqueid { get; set; }
        public T data { get; set; }
    }
}
