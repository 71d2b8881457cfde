/*
 * Models a photo set: a SQLite row and data-contract object that belongs to a PhotoLogSection and
 * holds Photos. Its code and display text come from Lexicon templates evaluated against
 * CompositeSpecifierDictionary. That dictionary merges specifiers from the owning PhotoLog, the
 * section and the set itself, and the nearer level wins. Many values are computed lazily and
 * cached in backing fields, so the chain PhotoLogSection then PhotoLog must be in place before
 * Code, names or filters are first read. Static factories build sets from specifier query strings,
 * including one set per combination of alternative values, and clone sets with their photos.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using SQLite;
using Dravoto.Models.Lib;
using Dravoto.Models.Lib.Extensions;
using Dravoto.Models.VocabularyModels;

namespace Dravoto.Models.PhotoLogModels
{
    /// <summary>
    /// Only members marked DataMember are part of the data contract; Notes and IsComplete are
    /// stored in SQLite but left out of it.
    /// </summary>
    [Table("PhotoSet")]
    [DataContract]
    public class PhotoSet : INamedEntity, ICodedEntity, IEntity, IParentEntity, IChildEntity
    {
        #region Entity Properties

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }

        string _code;

        /// <summary>
        /// Generated on first read when empty, which evaluates the PhotoSet.Code template and so
        /// needs PhotoLogSection and its PhotoLog set. A stored or assigned code is returned
        /// unchanged.
        /// </summary>
        [DataMember]
        public string Code
        {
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
        /// Stored under the column name "_photoLogSectionId". The PhotoLogSection object itself is
        /// not stored and must be attached separately.
        /// </summary>
        [Column("_photoLogSectionId")]
        public int PhotoLogSectionId { get; set; }

        [Ignore]
        public virtual PhotoLogSection PhotoLogSection { get; set; }

        [DataMember]
        public int DisplayOrder { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Comments { get; set; }
        public string Notes { get; set; }

        public bool IsComplete { get; set; }

        string _specifierValues;

        /// <summary>
        /// Built from SpecifierSet on first read when empty and then cached, so later changes to
        /// the SpecifierSet object do not rewrite this string. When both are empty, it is the query
        /// string of a new empty SpecifierSet.
        /// </summary>
        [DataMember]
        public string SpecifierValues
        {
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

        SpecifierSet _specifierSet;

        /// <summary>
        /// Parsed from the stored specifier string on first read, or created empty when that string
        /// is empty. Assigning SpecifierValues after that does not re-parse it.
        /// </summary>
        [Ignore]
        public virtual SpecifierSet SpecifierSet
        {
            get
            {
                if (_specifierSet == null)
                {
                    if (!String.IsNullOrEmpty(_specifierValues))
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


        Dictionary<string, Specifier> _compositeSpecifierDictionary;

        /// <summary>
        /// Merges specifiers in three passes so that a key defined nearer the set wins: PhotoLog
        /// first, then the section, then this set. Each later pass replaces an earlier entry with
        /// the same key, e.g. PhotoLog wall=A, section wall=B and set floor=2 give wall=B and
        /// floor=2.
        /// </summary>
        [Ignore, IgnoreDataMember]
        public virtual Dictionary<string, Specifier> CompositeSpecifierDictionary
        {
            get
            {
                if (_compositeSpecifierDictionary == null)
                {
                    Dictionary<string, Specifier> compositeSpecifierDictionary = new Dictionary<string, Specifier>();

                    ICollection<Specifier> photoSetSpecs = this.SpecifierSet.Specifiers;
                    ICollection<Specifier> photoLogSectionSpecs = this.PhotoLogSection.SpecifierSet.Specifiers;

                    // Keys at the PhotoLog level are added without a check, so they must be
                    // distinct there.
                    foreach (Specifier sp in this.PhotoLogSection.PhotoLog.SpecifierSet.Specifiers)
                    {
                        compositeSpecifierDictionary.Add(sp.Key, sp);
                    }

                    foreach (Specifier sp in photoLogSectionSpecs)
                    {
                        if (compositeSpecifierDictionary.ContainsKey(sp.Key))
                        {
                            compositeSpecifierDictionary.Remove(sp.Key);
                        }
                        compositeSpecifierDictionary.Add(sp.Key, sp);
                    }

                    foreach (Specifier sp in photoSetSpecs)
                    {
                        if (compositeSpecifierDictionary.ContainsKey(sp.Key))
                        {
                            compositeSpecifierDictionary.Remove(sp.Key);
                        }
                        compositeSpecifierDictionary.Add(sp.Key, sp);
                    }

                    // Cached until the setter assigns a new dictionary; later specifier changes do
                    // not rebuild it.
                    _compositeSpecifierDictionary = compositeSpecifierDictionary;
                }

                return _compositeSpecifierDictionary;

            }
            set
            {
                if (_compositeSpecifierDictionary != value)
                {
                    _compositeSpecifierDictionary = value;
                }
            }


        }


        [Ignore, IgnoreDataMember]
        public IEnumerable<Specifier> CompositeSpecifierList
        {
            get
            {
                return CompositeSpecifierDictionary.Values;
            }
        }


        HashSet<Photo> _photos;

        /// <summary>
        /// Not a SQLite column but part of the data contract. Reads never return null, because an
        /// empty set is created on demand.
        /// </summary>
        [Ignore, DataMember]
        public virtual ICollection<Photo> Photos
        {
            get
            {
                if (_photos == null)
                {
                    _photos = new HashSet<Photo>();
                }

                return _photos;
            }

            set
            {
                if (_photos != value)
                {
                    // Any other collection type is copied into a HashSet<Photo>. Assigning null is
                    // allowed; the next read then creates an empty set.
                    _photos = value.AsHashSet();
                }
            }
        }



        #endregion


        #region Derived Read-only Properties

        [Ignore, IgnoreDataMember]
        public virtual PhotoLog PhotoLog
        {
            get
            {
                return this.PhotoLogSection.PhotoLog;
            }
        }

        [Ignore, IgnoreDataMember]
        public virtual Lexicon Lexicon
        {
            get
            {
                return this.PhotoLogSection.Lexicon;
            }
        }

        [Ignore, IgnoreDataMember]
        public virtual int TotalPhotosCount
        {
            get
            {
                int total = 0;

                if (Photos != null)
                {
                    total = Photos.Count;
                }

                return total;
            }
        }

        /// <summary>
        /// Counts only captures whose ReviewStatus is ReviewApproved, Approved, Exported or
        /// Complete; a photo without a loaded PhotoCaptures collection contributes its CaptureCount
        /// instead. For example, one photo with captures Approved, Complete and a status outside
        /// those four, plus one photo with no collection and CaptureCount 4, gives 2 + 4 = 6.
        /// </summary>
        [Ignore, IgnoreDataMember]
        public virtual int TotalCapturesCount
        {
            get
            {
                int total = 0;

                if (Photos != null)
                {
                    foreach (Photo photo in Photos)
                    {
                        if (photo.PhotoCaptures != null)
                        {
                            foreach (PhotoCapture capture in photo.PhotoCaptures)
                            {
                                PhotoCaptureStatus rs = capture.ReviewStatus;

                                if (rs == PhotoCaptureStatus.ReviewApproved || rs == PhotoCaptureStatus.Approved || rs == PhotoCaptureStatus.Exported || rs == PhotoCaptureStatus.Complete)
                                {
                                    total++;
                                }

                            }
                        }
                        else
                        {
                            total += photo.CaptureCount;
                        }

                    }
                }

                return total;
            }
        }

        /// <summary>
        /// CompletePhotosCount and IncompletePhotosCount split Photos by IsComplete, so together
        /// they equal TotalPhotosCount.
        /// </summary>
        [Ignore, IgnoreDataMember]
        public virtual int CompletePhotosCount
        {
            get
            {
                int total = 0;

                if (Photos != null)
                {
                    foreach (Photo photo in Photos)
                    {
                        total += photo.IsComplete ? 1 : 0;
                    }
                }

                return total;
            }
        }

        [Ignore, IgnoreDataMember]
        public virtual int IncompletePhotosCount
        {
            get
            {
                int total = 0;

                if (Photos != null)
                {
                    foreach (Photo photo in Photos)
                    {
                        total += photo.IsComplete ? 0 : 1;
                    }
                }

                return total;
            }
        }


        #endregion


        #region Template Substitution Methods

        /// <summary>
        /// All four evaluators pass the merged specifier dictionary to the Lexicon reached through
        /// PhotoLogSection, so they share its cache and need the parent chain.
        /// </summary>
        public string EvaluateCodeTemplate(string templateKey)
        {
            Dictionary<string, Specifier> spLookup = CompositeSpecifierDictionary;
            return Lexicon.EvaluateCodeTemplate(this, templateKey, spLookup);
        }


        public string EvaluateNameTemplate(string templateKey)
        {
            Dictionary<string, Specifier> spLookup = CompositeSpecifierDictionary;
            return Lexicon.EvaluateNameTemplate(this, templateKey, spLookup);
        }

        public string EvaluateCodeTemplateString(string template)
        {
            Dictionary<string, Specifier> spLookup = CompositeSpecifierDictionary;
            return Lexicon.EvaluateCodeTemplateString(this, template, spLookup);
        }

        public string EvaluateNameTemplateString(string template)
        {
            Dictionary<string, Specifier> spLookup = CompositeSpecifierDictionary;
            return Lexicon.EvaluateNameTemplateString(this, template, spLookup, true);
        }


        #endregion


        #region Code Generation Methods
        /// <summary>
        /// Reading Code here may itself generate the code when it is empty, so this branch is
        /// skipped only when generation yields an empty string.
        /// </summary>
        public void UpdateCode()
        {
            if (!String.IsNullOrEmpty(Code))
            {
                if (Code.Contains("{")) //If the code contains "{", it should be reevaluated as a template; otherwise leave it alone
                {
                    Code = EvaluateCodeTemplateString(Code);
                }
            }
        }

        /// <summary>
        /// Regenerates unconditionally, replacing any stored or assigned code.
        /// </summary>
        public void RefreshCode()
        {
            Code = GenerateCode();
        }

        /// <summary>
        /// Sets Code as a side effect as well as returning the value, so calling it is enough to
        /// refresh the cached code.
        /// </summary>
        public string GenerateCode()
        {
            string code = "";

            code = EvaluateCodeTemplate("PhotoSet.Code");
            Code = code;
            return code;
        }
        #endregion



        #region Static factory methods

        /// <summary>
        /// Returns null instead of throwing when the set, its section or its log is missing,
        /// because any exception from the chain is swallowed.
        /// </summary>
        public static Lexicon GetLexicon(PhotoSet photoSet)
        {
            Lexicon lex = null;

            try
            {
                lex = photoSet.PhotoLogSection.PhotoLog.Lexicon;
            }
            catch { }

            return lex;
        }

        /// <summary>
        /// Returns null for an empty specifier string. The SpecifierSet is assigned directly and
        /// SpecifierValues is left empty, so the string is rebuilt from the parsed set on first
        /// read.
        /// </summary>
        public static PhotoSet Create(string specifierValues, int displayOrder = 0, string comments = "", IEnumerable<Photo> photos = null)
        {
            PhotoSet photoSet = null;

            if (String.IsNullOrEmpty(specifierValues))
            {
                return null;
            }

            photoSet = new PhotoSet()
            {
                DisplayOrder = displayOrder,
                Comments = comments,
            };

            if (photos != null)
            {
                photoSet.Photos.AddRange(photos);
            }

            photoSet.SpecifierSet = SpecifierSet.Create(specifierValues);

            return photoSet;
        }


        /// <summary>
        /// Expands a query string whose keys map to arrays of alternative values into one PhotoSet
        /// per combination. It walks the combinations like an odometer, with the last key turning
        /// fastest. For example, a→[1,2] and b→[x,y,z] give six sets (a=1&amp;b=x, a=1&amp;b=y,
        /// a=1&amp;b=z, a=2&amp;b=x and so on), with DisplayOrder counting up from displayOrder.
        /// </summary>
        public static List<PhotoSet> CreateList(string specifierValues, int displayOrder = 0, string comments = "", IEnumerable<Photo> photos = null)
        {
            var photoSetList = new List<PhotoSet>();

            Dictionary<string, string[]> pairs;


            pairs = Util.CreateSplitDictionaryFromQueryString(specifierValues);


            int count = pairs.Count;

            // splitCounts holds how many values each key has, and pairIndices holds the value
            // currently chosen for it; both follow the dictionary's enumeration order.
            List<int> splitCounts = new List<int>(pairs.Count);
            List<int> pairIndices = new List<int>(pairs.Count);
            for (int i = 0; i < count; i++)
            {
                var pair = pairs.ElementAt(i);
                splitCounts.Insert(i, pair.Value.Length);
                pairIndices.Insert(i, 0);
            }


            // No keys means no combinations, so an empty list is returned.
            bool done = (count == 0);

            while (!done)
            {
                string queryString = "";

                for (int i = 0; i < count; i++)
                {
                    var pair = pairs.ElementAt(i);
                    string key = pair.Key;
                    string value = pair.Value[pairIndices[i]];

                    queryString += String.Format("{0}={1}&", key, value);
                }

                // Drops the separator left after the last pair.
                queryString = queryString.TrimEnd('&');



                // Each set gets its own clones of the photos, so no Photo instance is shared
                // between sets.
                List<Photo> photosForPhotoSet = null;
                if (photos != null)
                {
                    photosForPhotoSet = Photo.CloneList(photos.ToList());
                }

                PhotoSet photoSet = PhotoSet.Create(queryString, displayOrder++, comments, photosForPhotoSet);
                photoSetList.Add(photoSet);


                // Advances the rightmost index. When it reaches its count, it resets to 0 and
                // carries into the key to its left, and a carry out of the first key ends the
                // loop.
                for (int i = count - 1; i >= 0; i--)
                {
                    pairIndices[i]++;

                    if (pairIndices[i] < splitCounts[i])
                    {
                        break;
                    }

                    pairIndices[i] = 0;

                    if (i == 0)
                    {
                        done = true;
                    }
                }
            }

            return photoSetList;
        }


        /// <summary>
        /// Copies Name, DisplayOrder, Comments, a cloned SpecifierSet and cloned photos. Id, Code,
        /// Notes, IsComplete and the parent section are not copied, so the copy needs a parent
        /// before its Code is read.
        /// </summary>
        public static PhotoSet Clone(PhotoSet objToClone)
        {
            PhotoSet objCopy = new PhotoSet()
            {
                Name = objToClone.Name,
                DisplayOrder = objToClone.DisplayOrder,
                Comments = objToClone.Comments,
                SpecifierSet = SpecifierSet.Clone(objToClone.SpecifierSet),
            };

            objCopy.Photos.AddRange(Photo.CloneList(objToClone.Photos.ToList()));

            return objCopy;
        }

        public static List<PhotoSet> CloneList(List<PhotoSet> listToClone)
        {
            List<PhotoSet> clonedList = new List<PhotoSet>();

            foreach (var itemToClone in listToClone)
            {
                clonedList.Add(Clone(itemToClone));
            }

            return clonedList;
        }

        #endregion


        #region IChildEntity

        #region Read-only Properties

        [Ignore, IgnoreDataMember]
        public string FullName
        {
            get
            {
                return EvaluateNameTemplate("PhotoSet.FullName");
            }
        }

        /// <summary>
        /// Falls back to the PhotoSet.DisplayName template when the PhotoSet.ShortName template
        /// evaluates to empty.
        /// </summary>
        [Ignore, IgnoreDataMember]
        public string ShortName
        {
            get
            {
                string name = "";

                name = EvaluateNameTemplate("PhotoSet.ShortName");

                if (String.IsNullOrEmpty(name))
                {
                    name = EvaluateNameTemplate("PhotoSet.DisplayName");

                }

                return name;
            }
        }

        /// <summary>
        /// The configured PhotoSetFileFilter text is treated as a name template and evaluated
        /// against this set's specifiers.
        /// </summary>
        [Ignore, IgnoreDataMember]
        public string FileFilter
        {
            get
            {
                return EvaluateNameTemplateString(AppConfig.PhotoSetFileFilter);
            }
        }

        /// <summary>
        /// Falls back to ShortName, and through it to the display-name template, when its own
        /// template is empty.
        /// </summary>
        [Ignore, IgnoreDataMember]
        public string FolderTreeNodeText
        {
            get
            {
                string name = "";

                name = EvaluateNameTemplate("PhotoSet.FolderTreeNodeText");

                if (String.IsNullOrEmpty(name))
                {
                    name = ShortName;
                }

                return name;
            }
        }

        /// <summary>
        /// When its own template is empty, prefixes the folder-tree text with the filter name in
        /// brackets, e.g. filter "North" and text "Wall A" give "[North] Wall A". Without a filter
        /// name, the folder-tree text is used alone.
        /// </summary>
        [Ignore, IgnoreDataMember]
        public string CodingTreeNodeText
        {
            get
            {
                string name = "";

                name = EvaluateNameTemplate("PhotoSet.CodingTreeNodeText");

                if (String.IsNullOrEmpty(name))
                {
                    string displayText = FolderTreeNodeText;

                    string filterName = EvaluateNameTemplate("PhotoSet.FilterName");

                    if (String.IsNullOrEmpty(filterName))
                    {
                        name = displayText;
                    }
                    else
                    {
                        name = $"[{filterName}] {displayText}";
                    }
                }

                return name;
            }
        }

        #endregion


        #region Addl. members for hierarchical/navigable model


        /// <summary>
        /// Mirrors the stored foreign key, so it is available even when the section object is not
        /// attached.
        /// </summary>
        [Ignore, IgnoreDataMember]
        public int ParentId
        {
            get
            {
                return PhotoLogSectionId;
            }
        }

        [Ignore, IgnoreDataMember]
        public IEntity Parent
        {
            get
            {
                return PhotoLogSection;
            }

            // Keeps the foreign key in step with the assigned section object.
            set
            {
                PhotoLogSection = value as PhotoLogSection;
                PhotoLogSectionId = PhotoLogSection.Id;

            }
        }
        #endregion


        #endregion


        #region Collection Management

        /// <summary>
        /// Returns null when i is not below the photo count; the order follows enumeration of the
        /// Photos collection.
        /// </summary>
        public IEntity GetChild(int i = 0)
        {
            IEntity child = null;

            if (Photos.Count > i)
            {
                child = Photos.ElementAt(i);
            }

            return child;
        }

        /// <summary>
        /// Builds a fresh list on each read, so adding to or removing from it leaves Photos
        /// unchanged.
        /// </summary>
        public IList<IEntity> Children
        {
            get
            {
                var children = new List<IEntity>();
                children.AddRange(this.Photos);
                return children;
            }
        }

        /// <summary>
        /// Only Photo instances join Photos, but any IChildEntity gets this set as its Parent, even
        /// when it is not a Photo.
        /// </summary>
        public void AddChild(IEntity child)
        {
            if (child is Photo)
            {
                this.Photos.Add(child as Photo);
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



        /// <summary>
        /// Removal and re-parenting are not supported on this type; these four members always throw
        /// NotSupportedException.
        /// </summary>
        public void RemoveChild(IEntity child)
        {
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








        /// <summary>
        /// The three cached names below re-evaluate on each read while their result is empty, since
        /// only a non-empty value is kept.
        /// </summary>
        string _displayName;

        /// <summary>
        /// Falls back to the Camera.PhotoSetPickerDisplay template when the PhotoSet.DisplayName
        /// template is empty.
        /// </summary>
        [Ignore, IgnoreDataMember]
        public string DisplayName
        {
            get
            {
                if (String.IsNullOrEmpty(_displayName))
                {
                    _displayName = EvaluateNameTemplate("PhotoSet.DisplayName");

                    if (String.IsNullOrEmpty(_displayName))
                    {
                        _displayName = EvaluateNameTemplate("Camera.PhotoSetPickerDisplay");
                    }
                }

                return _displayName;
            }
        }

        string _filterCode;

        /// <summary>
        /// Falls back to the PhotoSet.GroupSpecifiers code template.
        /// </summary>
        [Ignore, IgnoreDataMember]
        public string FilterCode
        {
            get
            {
                if (String.IsNullOrEmpty(_filterCode))
                {
                    _filterCode = EvaluateCodeTemplate("PhotoSet.FilterCode");

                    if (String.IsNullOrEmpty(_filterCode))
                    {
                        _filterCode = EvaluateCodeTemplate("PhotoSet.GroupSpecifiers");
                    }
                }

                return _filterCode;
            }
        }

        string _filterName;

        /// <summary>
        /// Falls back to the Camera.GroupPickerDisplay name template when PhotoSet.FilterName is
        /// empty.
        /// </summary>
        public string FilterName
        {
            get
            {
                if (String.IsNullOrEmpty(_filterName))
                {
                    _filterName = EvaluateNameTemplate("PhotoSet.FilterName");


                    if (String.IsNullOrEmpty(_filterName))
                    {
                        _filterName = EvaluateNameTemplate("Camera.GroupPickerDisplay");
                    }
                }

                return _filterName;
            }
        }


        public void RefreshPhotoCounts()
        {

        }


    }

}
