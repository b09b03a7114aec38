using System;
using System.Linq;
using Obvivia.ConnectorCommon;

namespace Obvivia.FacebookCommunity
{
    /// <summary>
    /// Base class from which all Facebook data objects are derived
    /// </summary>
    public abstract class FacebookBase
    {
        public enum BaseLoadState { Empty, Full, Partial, Error }

        protected string sID = string.Empty;
        protected FacebookSession objSession = null;
        private BaseLoadState nState = BaseLoadState.Empty;
        protected JSONObject objJSON;

        /// <summary>
        /// Data must contain an "id" entry or the constructor throws. Partial lets GetString fetch
        /// the full node the first time a key is missing.
        /// </summary>
        public FacebookBase(FacebookSession Host, JSONObject Data, BaseLoadState LoadType)
        {
            objSession = Host;
            nState = LoadType;
            objJSON = Data;
            sID = Data.Values["id"].ToString();
        }

        public FacebookSession Session
        {
            get { return objSession; }
        }

        public virtual string SortValue
        {
            get { return Name; }
        }

        /// <summary>
        /// The facebook node ID
        /// </summary>
        public string ID
        {
            get { return this.sID; }
        }

        public string Name
        {
            get { return GetString("name"); }
        }

        /// <summary>
        /// Marks this data object as dirty
        /// </summary>
        public void Refresh()
        {
            // The next GetString finds no keys and, because the state is Partial, reloads the
            // whole node from the server.
            nState = BaseLoadState.Partial;
            objJSON = new JSONObject();
        }


        /// <summary>
        /// This routine automatically fills the JSON with the rest of the data from the source if it has not already been done.
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        protected string GetString(string Key)
        {
            try
            {
                if (nState == BaseLoadState.Error) { return string.Empty; }
                // At most one fetch per load: once the state is Full, a key the server did not
                // return yields empty text, not another request.
                if (!objJSON.Values.ContainsKey(Key) && nState == BaseLoadState.Partial)
                {
                    objJSON = objSession.QueryID(sID);
                    nState = BaseLoadState.Full;
                }
                if (!objJSON.Values.ContainsKey(Key))
                {
                    return string.Empty;
                }
                return objJSON.Values[Key].ToString();
            }
            catch (Exception ex)
            {
                // After a failure the object stays in Error, and later reads return empty text
                // without a request.
                nState = BaseLoadState.Error;
                throw ex;
            }
        }
    }
}
