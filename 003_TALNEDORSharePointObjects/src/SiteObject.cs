/*
 * Holds one object that can be indexed: its identity from the base class, its group, URL and type,
 * and the settings that decide whether and how it is indexed. GetDatabaseProperties fills the
 * settings from stored rows matched by Id.
 */
using System;
using Microsoft.SharePoint;

namespace TALNEDOR.SharePointObjects
{
	internal class SiteObject : BaseObject
	{
		private string _group;
		private string _url;
		private SiteObjectType _type;
		/// <summary>
		/// Starts false, so an object with no matching stored row stays unindexed.
		/// </summary>
		private bool _index = false;
		private ObjectReferenceScope _indexScope;
		private IndexByProperty _indexByProperty;
		private bool _indexItems;
		private string _indexId;

		public string Group
		{
			get { return _group; }
			set { _group = value; }
		}

		public SiteObjectType SiteObjectType
		{
			get { return _type; }
			set { _type = value; }
		}

		public string Url
		{
			get { return _url; }
			set { _url = value; }
		}

		public bool Index
		{
			get { return _index; }
			set { _index = value; }
		}

		public ObjectReferenceScope IndexScope
		{
			get { return _indexScope; }
			set { _indexScope = value; }
		}

		public IndexByProperty IndexByProperty
		{
			get { return _indexByProperty; }
			set { _indexByProperty = value; }
		}

		public bool IndexItems
		{
			get { return _indexItems; }
			set { _indexItems = value; }
		}

		public string IndexId
		{
			get { return _indexId; }
			set { _indexId = value; }
		}

		/// <summary>
		/// Sets only identity and type; the indexing settings keep their defaults until read from
		/// the database.
		/// </summary>
		public SiteObject(
			string id,
			string name,
			SiteObjectType objectType)
		{
			Id = id;
			Name = name;
			_type = objectType;
		}

		public SiteObject()
		{
		}



	}
}
