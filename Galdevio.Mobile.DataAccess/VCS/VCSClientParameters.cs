/*
 * Gathers what one service call needs: the address object, key/value parameters, an optional raw
 * body with its media type, credentials, a timeout and flags. FullUrl appends the parameters to
 * the base address as an escaped query string, while Content and BodyContent turn the same
 * parameters into a form body. So for POST or PUT without a raw body they travel in both places.
 * Each of these properties builds a new string or content object on every read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;

namespace Galdevio.Mobile.DataAccess.VCS
{
    public class VCSClientParameters
    {
        VCSBaseUri _baseUri;
        Dictionary<string, string> _queryStringKeyValuePair;
        string _body;
        string _bodyType;

        public VCSClientCredentials Credentials { get; private set; }

        public int Timeout { get; private set; }

        public bool GZip { get; private set; }

        public bool IgnoreSuccessFail { get; private set; }

        public string BaseUri
        {
            get
            {
                return _baseUri.BaseUri;
            }
        }

        /// <summary>
        /// Null values become empty strings; FormUrlEncodedContent does the encoding of keys and
        /// values.
        /// </summary>
        public FormUrlEncodedContent Content
        {
            get
            {
                List<KeyValuePair<string, string>> _list = new List<KeyValuePair<string, string>>();
                foreach(var _kp in this._queryStringKeyValuePair)
                {
                    _list.Add(new KeyValuePair<string, string>(_kp.Key, _kp.Value ?? string.Empty));
                }
                return new FormUrlEncodedContent(_list);
            }
        }

        public ByteArrayContent BodyContent
        {
            get
            {
                // A StringContent is sent only when both body and media type are non-empty;
                // otherwise the form-encoded parameters are the body. Both types derive from
                // ByteArrayContent.
                if (!string.IsNullOrEmpty(_body) && !string.IsNullOrEmpty(_bodyType))
                {
                    return new StringContent(_body, Encoding.UTF8, _bodyType);
                }
                else
                {
                    return Content;
                }
            }
        }

        public string FullUrl
        {
            get
            {
                return BuildUri();
            }
        }

        public VCSBaseUri.VCSHttpVerbType HttpVerbType
        {
            get
            {
                return _baseUri.HttpVerbType;
            }
        }

        /// <summary>
        /// The empty dictionary gives a URL without a query string and an empty form body.
        /// </summary>
        public VCSClientParameters(VCSBaseUri baseUri, VCSClientCredentials credentials, int timeout) : this(baseUri, new Dictionary<string, string>(), credentials, timeout, false)
        {
        }

        public VCSClientParameters(VCSBaseUri vcsUri, Dictionary<string, string> parameters, VCSClientCredentials vcsClientCredentials, int TimeoutMilliseconds, bool gzip = false, bool ignoreSuccessFail = false)
        {
            _baseUri = vcsUri;
            // The caller's dictionary is kept by reference, so later changes to it show up in the
            // next FullUrl or Content read.
            _queryStringKeyValuePair = parameters;
            Credentials = vcsClientCredentials;
            Timeout = TimeoutMilliseconds;
            GZip = gzip;
            IgnoreSuccessFail = ignoreSuccessFail;
        }

        /// <summary>
        /// This overload leaves IgnoreSuccessFail false.
        /// </summary>
        public VCSClientParameters(VCSBaseUri baseUri, Dictionary<string, string> queryStringKeyValuePair, string body, string bodyType, VCSClientCredentials credentials, int timeout, bool gzip = false)
        {
            _baseUri = baseUri;
            _queryStringKeyValuePair = queryStringKeyValuePair;
            _body = body;
            _bodyType = bodyType;
            Credentials = credentials;
            Timeout = timeout;
            GZip = gzip;
        }

        private string BuildUri()
        {
            // Keys are appended unescaped, values escaped. Example: {id: "7", name: "a b"} gives
            // "base?id=7&name=a%20b&", and the trailing & is cut below.
            string _surl = _baseUri.BaseUri + "?";

            foreach (var kp in this._queryStringKeyValuePair)
            {
                _surl = _surl + kp.Key + "=" + Uri.EscapeDataString(kp.Value ?? string.Empty) + "&";
            };

            // With no parameters only the question mark remains, and it is dropped.
            if (_surl.EndsWith("?"))
            {
                _surl = _surl.Substring(0, _surl.Length - 1);
            };

            if (_surl.EndsWith("&"))
            {
                _surl = _surl.Substring(0, _surl.Length - 1);
            };

            return _surl;
        }
    }
}
