/*
 * Keeps an ordered list of WebRequest items behind the IList interface, with an enabled flag, a
 * name and a byte level stored beside it. Every list member simply forwards to the private List
 * created in the constructor, so the list is never null.
 */
namespace App.Requests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using F;

    public class WebRequestCollection: IList<WebRequest>
    {
        private bool isEnabled;
        private string name;
        /// <summary>
        /// Being a byte, the level can only hold 0 through 255.
        /// </summary>
        private byte level;
        private List<WebRequest> requests;

        public bool IsEnabled { get { return isEnabled; } set { isEnabled=value; } }
        public string Name { get { return name; } set { name=value; } }
        public byte Level { get { return level; } set { level=value; } }
        /// <summary>
        /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from the inner List.
        /// </summary>
        public WebRequest this[int webRequest] { get { return requests[webRequest]; } set { requests[webRequest]= value;} }
        public WebRequestCollection()
        {
            requests = new List<WebRequest>();
			this.Name = "";
        }

        public int Count { get { return requests.Count; } }
        /// <summary>
        /// List reports false here, so the collection can always be changed.
        /// </summary>
        public bool IsReadOnly { get { return ((ICollection<WebRequest>)requests).IsReadOnly; } }

        public int IndexOf(WebRequest webRequest) { return requests.IndexOf(webRequest); }
        public void Insert(int webRequest, WebRequest f) { requests.Insert(webRequest, f); }
        public void RemoveAt(int webRequest) { requests.RemoveAt(webRequest); }
        public void Add(WebRequest webRequest) { requests.Add(webRequest); }
        public void Clear() { requests.Clear(); }
        public bool Contains(WebRequest webRequest) { return requests.Contains(webRequest); }
        public void CopyTo(WebRequest[] webRequest, int f) { requests.CopyTo(webRequest, f); }
        /// <summary>
        /// Uses default equality, removes only the first match, and returns false when nothing
        /// matched.
        /// </summary>
        public bool Remove(WebRequest webRequest) { return requests.Remove(webRequest); }

        /// <summary>
        /// Changing the collection while a foreach loop is running makes the List enumerator throw
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<WebRequest> GetEnumerator() { return requests.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return requests.GetEnumerator(); }
    }
}
