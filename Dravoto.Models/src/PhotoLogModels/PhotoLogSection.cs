/*
 * Models one section of a photo log, stored in the PhotoLogSection table and serialized as a data
 * contract. A query string of specifier values defines the section; the string is parsed on demand
 * into a SpecifierSet. That set is laid over the parent PhotoLog's specifiers to form the
 * composite dictionary, which the Lexicon uses to evaluate every code and name template here.
 * Code, FilterCode, FilterName and the composite dictionary are computed on first read and then
 * cached, so PhotoLog must be assigned before any of them is read. The section owns a set of
 * PhotoSets whose photos and counts it totals, and CreateList expands multi-valued specifiers into
 * one section per combination.
 */
using Dravoto.Models.Lib;
using Dravoto.Models.Lib.Extensions;
using Dravoto.Models.VocabularyModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Dravoto.Models.PhotoLogModels
{
	[DataContract]
	[Table("PhotoLogSection")]
    public partial class PhotoLogSection : INamedEntity, ICodedEntity, IParentEntity, IChildEntity
	{
        private string _code;
        private string _specifierValues;
        private SpecifierSet _specifierSet;
        /// <summary>
        /// Cached merge of log and section specifiers, built on the first read of
        /// CompositeSpecifierDictionary and reset only by Clone or by that property's setter.
        /// </summary>
        private Dictionary<string, Specifier> _compositeSpecifierDictionary;
        private HashSet<PhotoSet> _photoSets;
        /// <summary>
        /// Cached union of the photos of every photo set; see AllPhotos.
        /// </summary>
        private HashSet<Photo> _allPhotos;
        /// <summary>
        /// Cached results of FilterCode and FilterName; an empty result is not kept, so it is
        /// evaluated again on the next read.
        /// </summary>
        private string _filterCode;
        private string _filterName;

        /// <summary>
        /// Returns the PhotoLog's lexicon, or null when section or its PhotoLog is null or reading
        /// throws, since every exception is swallowed here.
        /// </summary>
        public static Lexicon GetLexicon(PhotoLogSection section)
        {
            Lexicon lexicon = null;
            try
            {
                lexicon = section.PhotoLog.Lexicon;
            }
            catch (Exception)
            {

            }
            
            return lexicon;
        }

		/// <summary>
		/// Returns null for a null or empty specifier string. Otherwise the given photo sets are
		/// added as they are, not copied. The string is parsed straight into SpecifierSet while
		/// _specifierValues stays empty, so SpecifierValues is later rebuilt from the parsed set.
		/// </summary>
		public static PhotoLogSection Create(string specifierValues, int displayOrder = 0, string comments = "", IEnumerable<PhotoSet> photoSets = null)
		{
            PhotoLogSection section = null;
            if(String.IsNullOrEmpty(specifierValues))
            {
                return null;
            }

            section = new PhotoLogSection
            {
                Comments = comments,
                DisplayOrder = displayOrder
            };

            if (photoSets != null)
            {
                section.PhotoSets.AddRange(photoSets);
            }

            section.SpecifierSet = SpecifierSet.Create(specifierValues);

			return section;
		}

        /// <summary>
        /// Builds one section per combination of the values in the split specifier string, counting
        /// like an odometer with one index per key and the last key turning fastest. For key A with
        /// two values and key B with three, six sections come out in the order A0B0, A0B1, A0B2,
        /// A1B0, A1B1, A1B2, with display orders from displayOrder to displayOrder+5.
        /// </summary>
        public static List<PhotoLogSection> CreateList(string specifierValues, int displayOrder = 0, string comments = "", IEnumerable<PhotoSet> photoSets = null)
        {
            var sections = new List<PhotoLogSection>();

            Dictionary<string, string[]> splitDictionary = Util.CreateSplitDictionaryFromQueryString(specifierValues);

            int arrayLength = splitDictionary.Count;
            // Per key, the number of values it has and the index of the value used in the current
            // combination.
            List<int> arrayMaxIndex = new List<int>(splitDictionary.Count);
            List<int> arrayCurrIndex = new List<int>(splitDictionary.Count);

            for (int i = 0; i < arrayLength; i++)
            {
                var keyValuePair = splitDictionary.ElementAt(i);

                arrayMaxIndex.Insert(i, keyValuePair.Value.Length);
                arrayCurrIndex.Insert(i, 0);
            }

            // No keys means no combinations, so the loop is skipped and an empty list is returned.
            var finished = arrayLength == 0;

            while (!finished)
            {
                // Joins the current key=value pairs with '&' back into a query string, which
                // Create parses again.
                var sectionSpecifiers = "";
                for (int i = 0; i < arrayLength; i++)
                {
                    var keyValuePair = splitDictionary.ElementAt(i);
                    var key = keyValuePair.Key;
                    var value = keyValuePair.Value[arrayCurrIndex[i]];

                    sectionSpecifiers += string.Format("{0}={1}&", key, value);
                }

                sectionSpecifiers = sectionSpecifiers.TrimEnd('&');

                // Each section gets its own copy of the photo sets, so no two sections share
                // PhotoSet objects.
                List<PhotoSet> photoSetsClone = null;
                if (photoSets != null)
                {
                    photoSetsClone = PhotoSet.CloneList(photoSets.ToList());
                }

                // displayOrder++ passes the current value and then advances it for the next
                // section.
                var section = PhotoLogSection.Create(sectionSpecifiers, displayOrder++, comments, photoSetsClone);
                sections.Add(section);

                // Advances the index of the last key; on reaching its count it resets to zero and
                // carries into the key before it. A carry out of the first key means every
                // combination has been made.
                for (int i = arrayLength - 1; i >= 0; i--)
                {
                    arrayCurrIndex[i]++;

                    if (arrayCurrIndex[i] < arrayMaxIndex[i])
                    {
                        break;
                    }
                    else
                    {
                        arrayCurrIndex[i] = 0;

                        if (i == 0)
                        {
                            finished = true;
                        }
                    }
                }
            }

            return sections;
        }

        public static PhotoLogSection Clone(PhotoLogSection objToClone)
        {
            // MemberwiseClone copies every field, including cached names, codes and the PhotoLog
            // reference. The specifier set and the photo sets are replaced with copies, and the
            // composite dictionary and AllPhotos are built again from those.
            PhotoLogSection clone = (PhotoLogSection)objToClone.MemberwiseClone();

            // The private setter is used; the copied _specifierValues string still describes the
            // cloned set.
            clone.SpecifierSet = SpecifierSet.Clone(objToClone.SpecifierSet);
            clone._compositeSpecifierDictionary = null;
            clone._allPhotos = null;

            clone._photoSets = new HashSet<PhotoSet>();
            if (objToClone._photoSets != null)
            {
                clone._photoSets.AddRange( PhotoSet.CloneList(objToClone._photoSets.ToList()));
            }

            return clone;
        }

        /// <summary>
        /// Clones each section in list order through Clone; a null list throws when the foreach
        /// starts.
        /// </summary>
        public static List<PhotoLogSection> CloneList(List<PhotoLogSection> listToClone)
        {
            var clone = new List<PhotoLogSection>();
            foreach (PhotoLogSection item in listToClone)
            {
                clone.Add(PhotoLogSection.Clone(item));
            }

            return clone;
        }
        
        public PhotoLogSection()
        {}

        /// <summary>
        /// SQLite assigns the value on insert.
        /// </summary>
        [PrimaryKey]
		[AutoIncrement]
		public int Id { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Name
        {
            get;
            set;
        }

        [DataMember]
        public string Code
        {
            // An empty code is generated from the PhotoLogSection.Code template, which also stores
            // it through this setter. An empty result stays empty, so the next read evaluates the
            // template again.
            get
            {
                if (String.IsNullOrEmpty(_code))
                {
                    _code = GenerateCode();
                }
                return _code;
            }
            set { _code = value; }
        }

        /// <summary>
        /// Stored in the _photoLogId column; the Parent setter keeps it in step with PhotoLog.
        /// </summary>
        [Column("_photoLogId")]
        public int PhotoLogId { get; set; }

        /// <summary>
        /// Not stored in the table, so it must be assigned, for example through Parent, before
        /// reading any member that uses the composite dictionary or Lexicon.
        /// </summary>
        [Ignore]
		public virtual PhotoLog PhotoLog { get; set; }

        public Boolean IsComplete { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Comments { get; set; }
		public string Notes { get; set; }
        [DataMember]
        public int DisplayOrder { get; set; }

        [DataMember]
        public string SpecifierValues {
            // With no stored string, the value is derived from SpecifierSet and cached. If neither
            // exists, SpecifierSet becomes a new empty set and its query string is used.
            get
            {
                if (String.IsNullOrEmpty(_specifierValues))
                {
                    _specifierValues = SpecifierSet.ToQueryString();
                }
                return _specifierValues;
            }
            set { _specifierValues = value; }
        }

        [Ignore]
        public virtual SpecifierSet SpecifierSet
        {
            // Parsed from _specifierValues on first read only; once the set exists, assigning
            // SpecifierValues does not parse it again.
            get
            {
                if (_specifierSet == null)
                {
                    if( !String.IsNullOrEmpty(_specifierValues) )
                    {
                        _specifierSet = SpecifierSet.Create(_specifierValues);
                    }
                    else
                    {
                        _specifierSet = new SpecifierSet();
                    }
                }
                return _specifierSet;
            }

            private set { _specifierSet = value; }
        }

        // This is the complete specifier set
        [Ignore]
        public virtual Dictionary<string, Specifier> CompositeSpecifierDictionary
        {
            // Log specifiers go in first, then section specifiers replace log entries with the
            // same key. For a log with keys A and B and a section with B and C, the result holds A
            // from the log and B and C from the section.
            get
            {
                if (_compositeSpecifierDictionary == null)
                {
                    var compositeSpecifierDictionary = new Dictionary<string, Specifier>();

                    var sectionSpecifiers = this.SpecifierSet.Specifiers;

                    // Add photolog specifiers
                    foreach (var spec in this.PhotoLog.SpecifierSet.Specifiers)
                    {
                        compositeSpecifierDictionary.Add(spec.Key, spec);
                    }

                    // Then add/replace with section specifiers
                    foreach (var sectionSpec in sectionSpecifiers)
                    {
                        if (compositeSpecifierDictionary.ContainsKey(sectionSpec.Key))
                        {
                            compositeSpecifierDictionary.Remove(sectionSpec.Key);
                        }
                        compositeSpecifierDictionary.Add(sectionSpec.Key, sectionSpec);
                    }

                    _compositeSpecifierDictionary = compositeSpecifierDictionary;
                }
                return _compositeSpecifierDictionary;
            }
            // Assigning null makes the next read rebuild the dictionary from the current specifier
            // sets.
            set
            {
                if (_compositeSpecifierDictionary != value)
                {
                    _compositeSpecifierDictionary = value;
                }
            }
        }

        [Ignore]
        public virtual Lexicon Lexicon
		{
			// Reads through PhotoLog directly, unlike GetLexicon, so a null PhotoLog throws here.
			get
			{
				return this.PhotoLog.Lexicon;
			}
		}

        [Ignore]
        [DataMember]
        public virtual ICollection<PhotoSet> PhotoSets {
            get
            {
                if(_photoSets == null)
                {
                    _photoSets = new HashSet<PhotoSet>();
                }
                return _photoSets;
            }
            set
            {
                // Assigning the current collection back does nothing; in both cases the cached
                // AllPhotos keeps its contents.
                if(_photoSets != value)
                {
                    // Any other assigned collection is copied into a HashSet<PhotoSet>.
                    _photoSets = value.AsHashSet();
                }
            }
        }

        [Ignore]
        public virtual int TotalPhotoSetsCount
        {
            // Reads the field rather than PhotoSets so that counting doesn't create an empty
            // collection; the counts below do the same.
            get
            {
                var count = 0;

                if( _photoSets != null )
                {
                    count = _photoSets.Count;
                }

                return count;
            }
        }

        [Ignore]
        public virtual int CompletePhotoSetsCount
        {
            get
            {
                var completeCount = 0;

                if (_photoSets != null)
                {
                    foreach (var item in _photoSets)
                    {
                        completeCount += item.IsComplete ? 1 : 0;
                    }
                }

                return completeCount;
            }
        }

        [Ignore]
        public virtual int IncompletePhotoSetsCount
        {
            get
            {
                var incompleteCount = 0;

                if (_photoSets != null)
                {
                    foreach (var item in _photoSets)
                    {
                        incompleteCount += item.IsComplete ? 0 : 1;
                    }
                }

                return incompleteCount;
            }
        }

        [Ignore]
        public virtual int TotalCapturesCount
        {
            // Sums each photo set's own TotalCapturesCount; zero when there are no photo sets.
            get
            {
                int count = 0;
                
                if (_photoSets != null)
                {
                    foreach (var item in _photoSets)
                    {
                        count += item.TotalCapturesCount;
                    }
                }

                return count;
            }
        }

        [Ignore]
        public virtual int TotalPhotosCount
        {
            // Sums each set's own TotalPhotosCount. The complete and incomplete photo counts below
            // walk the de-duplicated AllPhotos instead, so the two kinds of total need not agree.
            get
            {
                int count = 0;

                if (_photoSets != null)
                {
                    foreach (var item in _photoSets)
                    {
                        count += item.TotalPhotosCount;
                    }
                }

                return count;
            }
        }

        [Ignore]
        [DataMember]
        public virtual ICollection<Photo> AllPhotos
        {
            get
            {
                // Built once from the photo sets present at the first read; a HashSet keeps a
                // photo found in several sets only once.
                if(_allPhotos == null)
                {
                    _allPhotos = new HashSet<Photo>();

                    if (_photoSets != null)
                    {
                        foreach (var photoSet in _photoSets)
                        {
                            _allPhotos.AddRange(photoSet.Photos);
                        }
                    }
                }

                return _allPhotos;
            }
        }

        [Ignore]
        public virtual int IncompletePhotosCount
        {
            get
            {
                int incompleteCount = 0;
                
                // Reading AllPhotos here builds its cache if it isn't built yet.
                foreach (var item in this.AllPhotos)
                {
                    incompleteCount += item.IsComplete ? 0 : 1;
                }

                return incompleteCount;
            }
        }

        [Ignore]
        public virtual int CompletePhotosCount
        {
            get
            {
                int completeCount = 0;

                foreach (var item in this.AllPhotos)
                {
                    completeCount += item.IsComplete ? 1 : 0;
                }
                return completeCount;
            }
        }

        [Ignore]
        public string FullName
        {
            get
            {
                return EvaluateNameTemplate("PhotoLogSection.FullName");
            }
        }

        [Ignore]
        public string ShortName
        {
            get
            {
                return EvaluateNameTemplate("PhotoLogSection.ShortName");
            }
        }

        [Ignore]
        public string WebCaption
        {
            get
            {
                // Takes the first non-empty value of the Web.SectionCaption template, then
                // ShortName, then FullName.
                string name = "";

                name = EvaluateNameTemplate("Web.SectionCaption");

                if(String.IsNullOrEmpty(name))
                {
                    name = this.ShortName;
                }

                if(String.IsNullOrEmpty(name))
                {
                    name = this.FullName;
                }

                return name;
            }
        }
        
        [Ignore]
        public string FolderTreeNodeText
        {
            get
            {
                // Falls back to ShortName when the FolderTreeNodeText template gives nothing.
                var name = "";
                name = EvaluateNameTemplate("PhotoLogSection.FolderTreeNodeText");

                if (String.IsNullOrEmpty(name))
                {
                    name = this.ShortName;
                }

                return name;
            }
        }

        [Ignore]
        public string CodingTreeNodeText
        {
            get
            {
                var name = "";

                // Without its own template, the text is the folder tree text, prefixed with the
                // filter name in brackets when one exists. For filter name "North" and folder text
                // "Wall 3" the result is "[North] Wall 3".
                name = EvaluateNameTemplate("PhotoLogSection.CodingTreeNodeText");

                if (String.IsNullOrEmpty(name))
                {
                    var displayText = this.FolderTreeNodeText;
                    var filterName = EvaluateNameTemplate("PhotoLogSection.FilterName");

                    if (String.IsNullOrEmpty(filterName))
                    {
                        name = displayText;
                    }
                    else
                    {
                        name = String.Format("[{0}] {1}", filterName, displayText);
                    }
                }

                return name;
            }
        }

        #region IChildEntity Implementation
        [Ignore]
        public int ParentId
        {
            get
            {
                // The stored column value, readable even when PhotoLog itself is not loaded.
                return this.PhotoLogId;
            }
        }

        [Ignore]
        public IEntity Parent
        {
            get
            {
                return this.PhotoLog;
            }
            // The value must be a PhotoLog; any other type, or null, leaves PhotoLog null and the
            // Id read then throws.
            set
            {
                this.PhotoLog = value as PhotoLog;
                this.PhotoLogId = this.PhotoLog.Id;
            }
        }

        private void photoSet_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IncompletePhotoCount")
            {
            }
        }
        #endregion

        public string FilterCode
        {
            // Uses the FilterCode template, or the SectionSpecifiers template when that gives
            // nothing; a non-empty result is cached.
            get
            {
                if (String.IsNullOrEmpty(_filterCode))
                {
                    _filterCode = this.EvaluateCodeTemplate("PhotoLogSection.FilterCode");

                    if (String.IsNullOrEmpty(_filterCode))
                    {
                        _filterCode = this.EvaluateCodeTemplate("PhotoLogSection.SectionSpecifiers");
                    }
                }
                return _filterCode;
            }
        }
        public string FilterName
        {
            get
            {
                // Uses the FilterName template, or the Camera.SectionPickerDisplay template when
                // that gives nothing; a non-empty result is cached.
                if (String.IsNullOrEmpty(_filterName))
                {
                    _filterName = this.EvaluateNameTemplate("PhotoLogSection.FilterName");

                    if (String.IsNullOrEmpty(_filterName))
                    {
                        _filterName = this.EvaluateNameTemplate("Camera.SectionPickerDisplay");
                    }
                }
                return _filterName;
            }
        }

        /// <summary>
        /// All four evaluators build or reuse the composite dictionary and then hand the section,
        /// the template key or text, and that dictionary to the PhotoLog's lexicon.
        /// </summary>
        public string EvaluateCodeTemplate(string templateKey)
        {
			var compositeSpecifierDictionary = this.CompositeSpecifierDictionary;
		    return this.Lexicon.EvaluateCodeTemplate(this, templateKey, compositeSpecifierDictionary);
		}

		public string EvaluateNameTemplate(string templateKey)
		{
			var compositeSpecifierDictionary = this.CompositeSpecifierDictionary;
		    return this.Lexicon.EvaluateNameTemplate(this, templateKey, compositeSpecifierDictionary);
		}

		public string EvaluateCodeTemplateString(string template)
		{
		    var compositeSpecifierDictionary = this.CompositeSpecifierDictionary;
		    return this.Lexicon.EvaluateCodeTemplateString(this, template, compositeSpecifierDictionary);
		}

		public string EvaluateNameTemplateString(string template)
		{
		    var compositeSpecifierDictionary = this.CompositeSpecifierDictionary;
		    return this.Lexicon.EvaluateNameTemplateString(this, template, compositeSpecifierDictionary, true);
		}

        public void UpdateCode()
        {
            // Only a code containing '{' is treated as a template string and replaced by its
            // evaluation. Reading Code here first generates it if it is empty.
            if(!String.IsNullOrEmpty(this.Code))
            {
                if (this.Code.Contains("{"))
                {
                    this.Code = EvaluateCodeTemplateString(this.Code);
                }
            }
        }

        public void RefreshCode()
        {
            // Discards any cached or assigned code and evaluates the template again.
            this.Code = GenerateCode();
        }

        public string GenerateCode()
        {
            string code = "";
            code = this.EvaluateCodeTemplate("PhotoLogSection.Code");

            // Storing the result means later reads of Code return it without evaluating, as long
            // as it is non-empty.
            this.Code = code;

            return code;
        }

        #region IParentEntity Implementation
        public IEntity GetChild(int i=0)
        {
            // Indexes the HashSet in its enumeration order; returns null when i is at or past the
            // end.
            IEntity entity = null;
            if (this.PhotoSets.Count > i)
            {
                entity = this.PhotoSets.ElementAt(i);
            }
            return entity;
        }

        public IList<IEntity> Children
        {
            get
            {
                // A new list on every read, so changing it does not change PhotoSets.
                var children = new List<IEntity>();

                children.AddRange(this.PhotoSets);

                return children;
            }
        }

        public void AddChild(IEntity child)
        {
            // Only PhotoSet children are stored, but any IChildEntity, stored or not, gets this
            // section as its Parent.
            if (child is PhotoSet)
            {
                this.PhotoSets.Add((PhotoSet)child);
            }
            if (child is IChildEntity)
            {
                ((IChildEntity)child).Parent = this;
            }
        }

        public void AddChildren(IEnumerable<IEntity> children)
        {
            foreach (var child in children)
            {
                AddChild(child);
            }
        }

        public void RemoveChild(IEntity child)
        {
            // Removal and re-parenting are not supported; each of these four members throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public void RemoveChildren(ICollection<IEntity> children)
        {
            throw new NotSupportedException();
        }

        public void AddTo(IParentEntity parent)
        {
            throw new NotSupportedException();
        }

        public void RemoveFrom(IParentEntity parent)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
