/*
 * PhotoLog is an entity stored in the PhotoLog table and serialized as a data contract. It heads a
 * tree of sections, photo sets, photos and photo captures, and it holds the Lexicon and
 * SpecifierSet that drive code and name templates. The bulk methods walk that tree level by level
 * in nested loops. UpdateCodes and RefreshCodes first re-point each child's Parent, so every level
 * is linked to its container before its code is recomputed. Several properties compute a value on
 * first read and keep it in a private field: LexiconCode, SpecifierValues, SpecifierSet and the
 * specifier dictionary.
 */
using System;
using System.Collections.Generic;
using Dravoto.Models.JobModels;
using Dravoto.Models.Lib.Extensions;
using SQLite;
using Dravoto.Models.VocabularyModels;
using Dravoto.Models.Lib;
using System.Runtime.Serialization;

namespace Dravoto.Models.PhotoLogModels
{
    [Table("PhotoLog")]
    [DataContract]
    public class PhotoLog : INamedEntity, ICodedEntity, IParentEntity
    {
        #region Constructors

        /// <summary>
        /// Factory method to create a new instance of a PhotoLog.
        /// </summary>
        /// <param name="lexicon">The lexicon to associate the PhotoLog with.</param>
        /// <param name="specifierValues">A query_string of specifier keys.</param>
        /// <param name="code">The code to assign.</param>
        /// <param name="name">The name to assign.</param>
        /// <param name="sections">Optional PhotoLogSection collection</param>
        /// <returns>An instance of a PhotoLog with the specified values and which implements all ModelObjectInterface specifications.</returns>
        public static PhotoLog Create(Lexicon lexicon, string specifierValues, string code, string name, IEnumerable<PhotoLogSection> sections = null)
        {
            // The Lexicon, Code and Name come from the arguments, and sections are added only when
            // a collection is given.
            PhotoLog log = null;

            log = new PhotoLog()
            {
                Lexicon = lexicon,
                Code = code,
                Name = name,
            };

            if (sections != null) log.PhotoLogSections.AddRange(sections);

            // The parsed set goes into the private SpecifierSet field while _specifierValues stays
            // null, so a later read of SpecifierValues rebuilds the query string from this set.
            log.SpecifierSet = SpecifierSet.Create(specifierValues);

            return log;
        }

        /// <summary>
        /// Creates a clone of the object.
        /// </summary>
        /// <param name="objToClone">The object to clone.</param>
        /// <returns>A clone of the PhotoLog.</returns>
        public static PhotoLog Clone(PhotoLog objToClone)
        {
            // MemberwiseClone is shallow: Id, Lexicon, JobFolder, the cached SpecifierSet and the
            // specifier dictionary are shared with the original rather than copied.
            PhotoLog cloneObj = (PhotoLog)objToClone.MemberwiseClone();
            // The clone's Name and Code are cleared so they can be set again for the new log.
            cloneObj.Name = "";
            cloneObj.Code = "";

            // A fresh HashSet is assigned here; without it the clone would add the cloned sections
            // into the original's collection through the shared reference.
            cloneObj.PhotoLogSections = new HashSet<PhotoLogSection>();
            cloneObj.PhotoLogSections.AddRange(PhotoLogSection.CloneList(objToClone.PhotoLogSections.ToList<PhotoLogSection>()));

            return cloneObj;
        }

        /// <summary>
        /// The sqlite-net library builds objects from table rows through a parameterless
        /// constructor.
        /// </summary>
        public PhotoLog() { }

        #endregion

        #region Fields

        #endregion

        #region Properties

        /// <summary>
        /// Ignore keeps this value out of the table, while DataMember still includes it in
        /// serialization.
        /// </summary>
        private string _lexiconCode = null;
        [Ignore, DataMember]
        public string LexiconCode
        {
            get
            {
                // The value is filled from Lexicon.Code, or "" when there is no Lexicon. Because
                // "" still counts as empty, the check runs again on each read until a Lexicon is
                // present.
                if (string.IsNullOrEmpty(_lexiconCode))
                {
                    _lexiconCode = (this.Lexicon != null) ? this.Lexicon.Code : "";
                }

                return _lexiconCode;
            }
            set { _lexiconCode = value; }
        }

        /*********************** ID ************************************************/
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /*********************** NAME ************************************************/

        /// <summary>
        /// Gets or sets a name for the PhotoLog
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name { get; set; }

        /*********************** CODE ************************************************/
        /// <summary>
        /// Gets or sets the Code for the PhotoLog
        /// </summary>
        /// <value>The code.</value>
        [DataMember]
        public string Code { get; set; }


        /********************* JOB FOLDER *************************************************/
        [Column("_jobFolderId")]
        public int? JobFolderId { get; set; }

        /// <summary>
        /// Gets or sets the JobFolder the photolog resides under.
        /// </summary>
        /// <value>The job folder.</value>
        [Ignore]
        public virtual JobFolder JobFolder { get; set; }

        /******************************* LEXICON ***************************************/

        [Column("_lexiconId")]
        public int LexiconId { get; set; }

        /// <summary>
        /// Gets or sets a Lexicon.
        /// </summary>
        /// <value>A Lexicon.</value>
        [DataMember, Ignore]
        public virtual Lexicon Lexicon { get; set; }

        public bool IsComplete { get; set; }

        [Column("_photoLogTemplateId")]
        public int? PhotoLogTemplateId { get; set; }

        [Ignore]
        public virtual PhotoLogTemplate PhotoLogTemplate { get; set; }

        /************** SPECIFIERS ************************************************************/
        private string _specifierValues = null;
        /// <summary>
        /// This property is the stored column. When empty, the getter derives it from
        /// SpecifierSet.ToQueryString() and keeps the result.
        /// </summary>
        [DataMember]
        public string SpecifierValues
        {
            get
            {
                if (string.IsNullOrEmpty(_specifierValues))
                {
                    _specifierValues = this.SpecifierSet.ToQueryString();
                }

                return _specifierValues;
            }
            set
            {
                _specifierValues = value;
            }
        }

        private SpecifierSet _specifierSet = null;
        [Ignore]
        public virtual SpecifierSet SpecifierSet
        {
            // The getter reads the field _specifierValues, not the SpecifierValues property, so
            // the two getters never call each other.
            get
            {
                // The set is parsed once and then kept. Assigning SpecifierValues after the first
                // read does not replace the cached set. When both values are empty, an empty
                // SpecifierSet is created.
                if (_specifierSet == null)
                {
                    if (!string.IsNullOrEmpty(this._specifierValues))
                    {
                        this._specifierSet = SpecifierSet.Create(this._specifierValues);
                    }
                    else {
                        this._specifierSet = new SpecifierSet();
                    }
                }
                
                return _specifierSet;
            }
            private set
            {
                _specifierSet = value;
            }
        }

        private HashSet<PhotoLogSection> _photoLogSections = null;
        [Ignore, DataMember]
        public virtual ICollection<PhotoLogSection> PhotoLogSections
        {
            // The collection is created empty on first read, so callers never see null here.
            get
            {
                if (_photoLogSections == null)
                    _photoLogSections = new HashSet<PhotoLogSection>();
                return _photoLogSections;
            }
            set
            {
                // Assigning the same reference is a no-op; any other collection is stored through
                // AsHashSet.
                if (_photoLogSections != value)
                    _photoLogSections = value.AsHashSet();
            }
        }

        
        /// <summary>
        /// Gets the job from this objects hierarchy.
        /// </summary>
        /// <value>The job.</value>
        [Ignore]
        public virtual Job Job
        {
            get
            {
                // Job is null when no JobFolder is loaded, and Project and Site below then also
                // return null.
                if (this.JobFolder != null)
                    return this.JobFolder.Job;
                else
                    return null;
            }
        }

        /// <summary>
        /// Associated Project via its Job.
        /// </summary>
        [Ignore]
        public virtual Project Project
        {
            get
            {
                if (this.Job != null) return this.Job.Project;
                return null;
            }
        }

        /// <summary>
        /// Gets the Site owning this PhotoLog.
        /// </summary>
        [Ignore]
        public virtual Site Site
        {
            get
            {
                if (this.Job != null) return this.Job.Site;
                return null;
            }
        }


        private Dictionary<string, Specifier> _compositeEntityAttibuteDictionary = null;
        /// <summary>
        /// A Dictionary object of appuser and specifiervalue properties for composite key generation
        /// </summary>
        [Ignore]
        public virtual Dictionary<string, Specifier> CompositeEntityAttibuteDictionary
        {
            get
            {
                // The dictionary is built once from SpecifierSet.Specifiers and keyed by each
                // specifier's Key. Dictionary.Add throws an ArgumentException if two specifiers
                // share a Key.
                if (_compositeEntityAttibuteDictionary == null)
                {
                    var dict = new Dictionary<string, Specifier>();

                    foreach (var s in this.SpecifierSet.Specifiers)
                    {
                        dict.Add(s.Key, s);
                    }

                    _compositeEntityAttibuteDictionary = dict;
                }


                return _compositeEntityAttibuteDictionary;
            }
            set
            {
                // A dictionary assigned here replaces the cached one, and it is not rebuilt from
                // SpecifierSet.
                if (this._compositeEntityAttibuteDictionary != value)
                {
                    this._compositeEntityAttibuteDictionary = value;
                }
            }
        }

        /// <summary>
        /// Gets the complete PhotoLogSection object references to the PhotoSets found in this PhotoLog.
        /// </summary>
        /// <returns>The photo sets.</returns>
        [Ignore]
        public HashSet<PhotoSet> AllPhotoSets
        {
            get
            {
                // A new set is built on each read, so changing the result does not change the
                // sections. Sets reached through more than one section count once.
                var result = new HashSet<PhotoSet>();
                
                foreach (var section in this.PhotoLogSections)
                {
                    result.AddRange(section.PhotoSets);
                }

                return result;
            }
        }

         /// <summary>
        /// Gets the complete PhotoLogSection object references to the Photos found in this PhotoLog.
        /// </summary>
        /// <returns>The photos.</returns>
        [Ignore]
        public HashSet<Photo> AllPhotos
        {
            get
            {
                var result = new HashSet<Photo>();

                // Photos are gathered through AllPhotoSets, so each read rebuilds both sets.
                foreach(var photoSet in this.AllPhotoSets)
                {
                    result.AddRange(photoSet.Photos);
                }

                return result;
            }
        }

        [Ignore]
        public Photo FirstPhoto
        {
            get
            {
                Photo photo = null;

                // Any level that is empty makes ElementAt throw, and the catch turns that into a
                // null result. First means first in enumeration order of each collection.
                try { photo = this.PhotoLogSections.ElementAt(0).PhotoSets.ElementAt(0).Photos.ElementAt(0); }
                catch (Exception) { }

                return photo;
            }
        }

        [Ignore]
        public List<PhotoCapture> AllPhotoCaptures
        {
            get
            {
                // A List is used here, so unlike AllPhotos the captures are not deduplicated.
                var result = new List<PhotoCapture>();

                foreach (var photo in this.AllPhotos)
                {
                    result.AddRange(photo.PhotoCaptures);
                }

                return result;
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Only photos are refreshed here, and Parent links are not reset first, unlike
        /// RefreshCodes.
        /// </summary>
        public void RefreshPhotoCodes()
        {
            foreach (var section in this.PhotoLogSections)
            {
                foreach (var set in section.PhotoSets)
                {
                    foreach (var photo in set.Photos)
                    {
                        photo.RefreshCode();
                    }
                }
            }
        }

        
        public void UpdateCodes()
        {
            // Parent links are reset before any code changes, so each entity reaches its current
            // container.
            this.RefreshEntityParents();
            foreach (var section in this.PhotoLogSections)
            {
                // Order is top-down: a section is handled before its sets, and a set before its
                // photos. A child's code is therefore computed after its parent's.
                section.UpdateCode();
                foreach (var set in section.PhotoSets)
                {
                    set.UpdateCode();
                    foreach (var photo in set.Photos)
                    {
                        photo.UpdateCode();
                    }
                }
            }
        }

        public void RefreshCodes()
        {
            this.RefreshEntityParents();
            foreach (var section in this.PhotoLogSections)
            {
                section.RefreshCode();
                foreach (var set in section.PhotoSets)
                {
                    set.RefreshCode();
                    foreach (var photo in set.Photos)
                    {
                        photo.RefreshCode();
                    }
                }
            }
        }

        /// <summary>
        /// Every photo's export filename is regenerated, whatever it held before.
        /// </summary>
        public void GenerateExportFileNames()
        {
            foreach (var section in this.PhotoLogSections)
            {
                foreach (var set in section.PhotoSets)
                {
                    foreach (var photo in set.Photos)
                    {
                        photo.GenerateExportFileName();
                    }
                }
            }
        }

        public void EvaluateExportFileNameTemplates()
        {
            foreach (var section in this.PhotoLogSections)
            {
                foreach (var set in section.PhotoSets)
                {
                    foreach (var photo in set.Photos)
                    {
                        // Only photos that already hold an ExportFileName are regenerated; photos
                        // without one are left empty.
                        if (!string.IsNullOrEmpty(photo.ExportFileName))
                        {
                            photo.GenerateExportFileName();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This sets each section's Parent to this log, each set's to its section and each photo's
        /// to its set.
        /// </summary>
        private void RefreshEntityParents()
        {
            foreach (var section in this.PhotoLogSections)
            {
                section.Parent = this;
                foreach (var set in section.PhotoSets)
                {
                    set.Parent = section;
                    foreach (var photo in set.Photos)
                    {
                        photo.Parent = set;
                    }
                }
            }
        }

        public string EvaluateCodeTemplate(string templateKey)
        {
            // The template is filled from the cached specifier dictionary and this log. Lexicon
            // must be set, or the call fails with a null reference.
            var dictionary = this.CompositeEntityAttibuteDictionary;

            return this.Lexicon.EvaluateCodeTemplate(this, templateKey, dictionary);
        }

        public string EvaluateNameTemplate(string templateKey)
        {
            var dictionary = this.CompositeEntityAttibuteDictionary;

            return this.Lexicon.EvaluateNameTemplate(this, templateKey, dictionary);
        }

        #endregion

        #region IParentObject

        public IEntity GetChild(int i = 0)
        {
            IEntity child = null;

            // An index at or past the count gives null; for example, with 2 sections GetChild(2)
            // returns null.
            if (this.PhotoLogSections.Count > i)
            {
                child = this.PhotoLogSections.ElementAt(i);
            }

            return child;

        }

        public IList<IEntity> Children
        {
            get
            {
                // A new list is built on each read, so adding to or removing from it does not
                // change PhotoLogSections.
                var children = new List<IEntity>();
                children.AddRange(this.PhotoLogSections);
                return children;
            }
        }

        public void AddChild(IEntity child)
        {
            // Only a PhotoLogSection is stored in the collection.
            if (child is PhotoLogSection)
            {
                this.PhotoLogSections.Add((PhotoLogSection)child);
            }

            // Any IChildEntity gets this log as its Parent, even one that is not added to
            // PhotoLogSections.
            if (child is IChildEntity)
            {
                ((IChildEntity)child).Parent = this;
            }
        }

        public void AddChildren(IEnumerable<IEntity> children)
        {
            // Each child goes through AddChild, so the same section check and Parent assignment
            // apply to each one.
            foreach (IEntity child in children)
            {
                this.AddChild(child);
            }
        }

        /// <summary>
        /// Removes a contained object
        /// </summary>
        /// <param name="child">The item to remove.</param>
        public void RemoveChild(IEntity child)
        {
            // Removing a child is not supported, and this always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes the children.
        /// </summary>
        /// <param name="children">The collection of items to remove.</param>
        public void RemoveChildren(ICollection<IEntity> children)
        {
            // Removing several children is not supported either, and this always throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
