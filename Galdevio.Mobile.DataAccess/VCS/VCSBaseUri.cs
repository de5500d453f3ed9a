/*
 * Builds the address of one service call from a root address, a request kind and a method name,
 * and carries the HTTP verb alongside it. The constructor trims both strings, drops one trailing
 * slash from each and appends a slash to the root. BaseUri then rebuilds the address on every read
 * by putting EntitySubmit/ or EntityView/ between root and method name.
 */
using System;

namespace Galdevio.Mobile.DataAccess.VCS
{
    public class VCSBaseUri
    {
        string _baseUri = null;
        VCSRequestType _vCSRequestType;
        VCSHttpVerbType _vCSHttpVerbType;
        string _identifier = null;

        public enum VCSRequestType
        {
            EntitySubmit,
            EntityView,
            StoredProcedure, Engineer, LSP, None, NONE, Form, Quote, VCS, WithToken, GTO, ExecuteFunction, ApiRequest, Single
        }

        public enum VCSHttpVerbType
        {
            GET,
            POST,
            /// <summary>
            /// Post is an alias with the same value as POST, so the two compare equal.
            /// </summary>
            Post = POST,
            PUT,
            DELETE
        }

        public VCSBaseUri(string RootAddress, VCSHttpVerbType VSCHttpVerb, VCSRequestType vcsRequestType, string vcsMethodName)
        {
            // A null RootAddress or vcsMethodName throws NullReferenceException here or at the
            // Trim below.
            _baseUri = RootAddress.Trim();
            _vCSHttpVerbType = VSCHttpVerb;
            if (_baseUri.EndsWith("/"))
            {
                _baseUri = _baseUri.Substring(0, _baseUri.Length - 1);
            };
            _baseUri = _baseUri + @"/";
            _vCSRequestType = vcsRequestType;
            _identifier = vcsMethodName.Trim();
            if (_identifier.EndsWith("/"))
            {
                _identifier = _identifier.Substring(0, _identifier.Length - 1);
            }
        }

        public string BaseUri
        {
            get
            {
                return BuildBaseUri();
            }
        }

        public VCSHttpVerbType HttpVerbType
        {
            get {
                return _vCSHttpVerbType;
            }
        }

        private string BuildBaseUri()
        {
            string _sbaseUri = _baseUri;

            if (_vCSRequestType == VCSRequestType.EntitySubmit)
            {
                _sbaseUri = _sbaseUri + @"EntitySubmit/";
            }
            else
            {
                _sbaseUri = _sbaseUri + @"EntityView/";
            };

            _sbaseUri = _sbaseUri + _identifier;

            return _sbaseUri;
        }
    }
}
