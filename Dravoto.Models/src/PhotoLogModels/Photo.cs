/*
 * Models one entry of a photo set, holding its flags, specifiers and captures; SQLite attributes
 * map it to a table and DataContract attributes control serialization. Its code, names, captions
 * and file names are computed on demand by passing the photo and a merged specifier dictionary to
 * the Lexicon reached through PhotoSet. Because of that, PhotoSet and its section and log chain
 * must be linked before any of those getters or generators run. The merged dictionary combines
 * log, section, set and photo specifiers, with later levels overriding earlier ones, and is cached
 * on first use. Code, SpecifierValues, SpecifierSet and PhotoCaptures are filled lazily in their
 * getters. The photo sits under a PhotoSet and holds PhotoCaptures, and removing or detaching it
 * always throws.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using SQLite;

using Dravoto.Models.Lib;
using Dravoto.Models.Lib.Extensions;
using Dravoto.Models.JobModels;
using Dravoto.Models.VocabularyModels;


namespace Dravoto.Models.PhotoLogModels
{
  [Table("Photo")]
  [DataContract(IsReference = false)]
  public partial class Photo : INamedEntity, IParentEntity, IChildEntity
  {
    /// <summary>
    /// Leaves every backing field unset; the getters below create collections and derived values on
    /// first read.
    /// </summary>
    public Photo()
    {
    }

    private int _id;
    /// <summary>
    /// AutoIncrement lets SQLite assign this key on insert, so new photos keep 0 until they are
    /// saved.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int Id
    {
      get { return this._id; }
      set
      {
        if (this._id != value)
        {
          this._id = value;
        }
      }
    }

    private string _code;
    [DataMember]
    public string Code
    {
      // Reading Code generates it from the "Photo.Code" template when empty, which needs PhotoSet
      // linked. If the template yields an empty string, every later read evaluates it again.
      get
      {
        if (string.IsNullOrEmpty(this._code))
        {
          // GenerateCode already stores the result through the setter, and the setter writes the
          // field directly, so there is no recursion back into this getter.
          _code = this.GenerateCode();
        }
        return this._code;
      }
      set => this._code = value;
    }

    [DataMember(EmitDefaultValue = false)]
    public string Name { get; set; }

    public DateTime Now => DateTime.Now;
    public DateTime UtcNow => DateTime.UtcNow;

    /// <summary>
    /// Walks PhotoSet, PhotoLogSection and PhotoLog to the log's Lexicon, and returns null instead
    /// of throwing when any link is missing. The Lexicon property, by contrast, goes through
    /// PhotoSet and throws if PhotoSet is null.
    /// </summary>
    public static Lexicon GetLexicon(Photo photo)
    {
      Lexicon lexicon = null;
      try
      {
        lexicon = photo.PhotoSet.PhotoLogSection.PhotoLog.Lexicon;
      }
      catch { }

      return lexicon;
    }

    /// <summary>
    /// Returns null for null or empty specifierValues. The export template is stored in
    /// ExportFileName, and GenerateExportFileName later overwrites it with the evaluated name.
    /// </summary>
    public static Photo Create(string specifierValues, int displayOrder = 0, string comments = "", bool isRequired = false, bool isPriority = false, bool isSeries = false, bool isBarcodeRequired = false, string exportFileNameTemplate = "")
    {
      if (string.IsNullOrEmpty(specifierValues))
      {
        return null;
      }
      var entity = new Photo
      {
        Comments = comments,
        DisplayOrder = displayOrder,
        IsRequired = isRequired,
        IsPriority = isPriority,
        IsSeries = isSeries,
        IsBarcodeRequired = isBarcodeRequired,
        ExportFileName = exportFileNameTemplate,
        SpecifierSet = SpecifierSet.Create(specifierValues)
      };

      return entity;
    }

    /// <summary>
    /// Copies only the descriptive fields and a cloned SpecifierSet. Id, Code, PhotoSet,
    /// PhotoSetId, captures, FileName, Notes, IsComplete and CaptureCount keep their defaults, so
    /// the copy must be attached before its code can be generated.
    /// </summary>
    public static Photo Clone(Photo objToClone)
    {
      var entity = new Photo
      {
        Name = objToClone.Name,
        DisplayOrder = objToClone.DisplayOrder,
        Comments = objToClone.Comments,
        SpecifierSet = SpecifierSet.Clone(objToClone.SpecifierSet),
        IsPriority = objToClone.IsPriority,
        IsRequired = objToClone.IsRequired,
        IsSeries = objToClone.IsSeries,
        IsBarcodeRequired = objToClone.IsBarcodeRequired,
        ExportFileName = objToClone.ExportFileName,
      };

      return entity;
    }

    /// <summary>
    /// Clones each photo in list order into a new list; the input list itself is left untouched.
    /// </summary>
    public static List<Photo> CloneList(List<Photo> listToClone)
    {
      var clonedList = new List<Photo>();
      foreach (var photo in listToClone)
      {
        clonedList.Add(Photo.Clone(photo));
      }
      return clonedList;
    }

    /// <summary>
    /// Foreign key stored in the "_photoSetId" column. The PhotoSet object below is not persisted
    /// and must be linked separately, for example through Parent.
    /// </summary>
    [Column("_photoSetId")]
    public int PhotoSetId { get; set; }
    [Ignore]
    public virtual PhotoSet PhotoSet { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public bool IsComplete { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public bool IsRequired { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public bool IsPriority { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public bool IsSeries { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public bool IsBarcodeRequired { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string Comments { get; set; }

    /// <summary>
    /// Because of EmitDefaultValue, this is serialized only when it is true.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public bool HasComments
    {
      get => !string.IsNullOrEmpty(this.Comments);
    }

    public string Notes { get; set; }
    [DataMember(EmitDefaultValue = false)]
    public int DisplayOrder { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public int CaptureCount { get; set; }

    public string FileName { get; set; }

    public string ExportFileName { get; set; }

    [Ignore]
    public string FullName
    {
      get => EvaluateNameTemplate("Photo.FullName");
    }

    /// <summary>
    /// Falls back to the "Photo.DisplayName" template when the "Photo.ShortName" template gives
    /// null or empty.
    /// </summary>
    [Ignore]
    public string ShortName
    {
      get
      {
        var s = "";
        s = EvaluateNameTemplate("Photo.ShortName");
        if (string.IsNullOrEmpty(s))
        {
          s = EvaluateNameTemplate("Photo.DisplayName");
        }
        return s;
      }
    }

    [Ignore]
    public string ReviewImageCaption
    {
      get
      {
        // Tries the photo caption template, then the camera caption template, then FullName, and
        // removes " (General)" from whichever is chosen. For example, "Roof (General) North"
        // becomes "Roof North".
        var s = EvaluateNameTemplate("Photo.ReviewImageCaption");
        if (string.IsNullOrEmpty(s))
        {
          s = this.EvaluateNameTemplate("Camera.ReviewImageCaption");
          if (string.IsNullOrEmpty(s))
          {
            s = FullName;
          }
        }
        s = s.Replace(" (General)", "");
        return s;
      }
    }

    [Ignore]
    public string ThumbnailTitle
    {
      get
      {
        var s = EvaluateNameTemplate("Photo.ThumbnailTitle");
        if (string.IsNullOrEmpty(s))
        {
          s = this.EvaluateNameTemplate("Web.ThumbnailCaption");
        }
        if (string.IsNullOrEmpty(s))
        {
          // This last fallback reads PhotoSet.ShortName directly, so it also requires PhotoSet.
          s = $"{PhotoSet.ShortName} {ShortName}".Trim();
        }
        // Drops the last word when the title ends in "general", "photo" or "series" (any case) and
        // has a space. For example, "Kitchen Series" becomes "Kitchen", while a lone "Series" is
        // kept.
        if ((s.EndsWith("general", StringComparison.CurrentCultureIgnoreCase) ||
            s.EndsWith("photo", StringComparison.CurrentCultureIgnoreCase) ||
            s.EndsWith("series", StringComparison.CurrentCultureIgnoreCase)) &&
            s.Contains(" "))
        {
          s = s.Substring(0, s.LastIndexOf(' '));
        }

        return s;
      }
    }

    private HashSet<PhotoCapture> _photoCaptures;
    [DataMember]
    [Ignore]
    public virtual ICollection<PhotoCapture> PhotoCaptures
    {
      get
      {
        // Lazy creation means callers never see null, even after DataContract deserialization,
        // which does not run constructors.
        if (this._photoCaptures == null)
        {
          this._photoCaptures = new HashSet<PhotoCapture>();
        }
        return this._photoCaptures;
      }
      set
      {
        if (this._photoCaptures != value)
        {
          // Any other ICollection passed in is copied into a HashSet.
          this._photoCaptures = value.AsHashSet();
        }
      }
    }

    private string _specifierValues;
    [DataMember]
    public string SpecifierValues
    {
      get
      {
        // When no raw value has been set, the string is rebuilt from SpecifierSet and cached.
        // Assigning a new string later does not reparse an already built SpecifierSet, so the two
        // stay in step only if the string is set before SpecifierSet is first read.
        if (string.IsNullOrEmpty(this._specifierValues))
        {
          this._specifierValues = this.SpecifierSet.ToQueryString();
        }
        return this._specifierValues;
      }
      set
      {
        this._specifierValues = value;
      }
    }

    private SpecifierSet _specifierSet;
    [Ignore]
    public virtual SpecifierSet SpecifierSet
    {
      get
      {
        // Parses the raw specifier string on first read; with no string, an empty set is created.
        // The private setter is used by Create and Clone.
        if (this._specifierSet == null)
        {
          if (!string.IsNullOrEmpty(this._specifierValues))
          {
            this._specifierSet = SpecifierSet.Create(this._specifierValues);
          }
          else
          {
            this._specifierSet = new SpecifierSet();
          }
        }
        return this._specifierSet;
      }
      private set => this._specifierSet = value;
    }

    [Ignore]
    public virtual Lexicon Lexicon
    {
      // The navigation shortcuts below all go through PhotoSet, and the later ones through
      // PhotoLog, so they throw when those links are null.
      get => PhotoSet.Lexicon;
    }

    [Ignore]
    public virtual PhotoLog PhotoLog
    {
      get => PhotoSet.PhotoLog;
    }

    [Ignore]
    public virtual Job Job
    {
      get => PhotoLog.Job;
    }

    [Ignore]
    public virtual Project Project
    {
      get => PhotoLog.Project;
    }

    [Ignore]
    public virtual Site Site
    {
      get => PhotoLog.Site;
    }

    [Ignore]
    public virtual PhotoLogSection PhotoLogSection
    {
      get => PhotoSet.PhotoLogSection;
    }

    private Dictionary<string, Specifier> _compositeSpecifierDictionary;
    [Ignore]
    public virtual Dictionary<string, Specifier> CompositeSpecifierDictionary
    {
      get
      {
        // Built once and cached, so later changes to any level's specifiers are not seen until the
        // property is assigned; assigning null forces a rebuild on the next read.
        if (this._compositeSpecifierDictionary == null)
        {
          Dictionary<string, Specifier> dictionary = new Dictionary<string, Specifier>();

          ICollection<Specifier> photoSpecs = this.SpecifierSet.Specifiers;
          ICollection<Specifier> photoSetSpecs = this.PhotoSet.SpecifierSet.Specifiers;
          ICollection<Specifier> photoLogSectionSpecs = this.PhotoSet.PhotoLogSection.SpecifierSet.Specifiers;
          // The photo log's keys go in with Add, so a repeated key within that level throws. The
          // section, set and photo levels then replace matching keys, and the last level wins. For
          // example, if "Area" is A in the log and B in the set, the result is B.
          foreach (var spec in this.PhotoSet.PhotoLogSection.PhotoLog.SpecifierSet.Specifiers)
          {
            dictionary.Add(spec.Key, spec);
          }
          foreach (var spec in photoLogSectionSpecs)
          {
            if (dictionary.ContainsKey(spec.Key))
              dictionary.Remove(spec.Key);
            dictionary.Add(spec.Key, spec);
          }
          foreach (var spec in photoSetSpecs)
          {
            if (dictionary.ContainsKey(spec.Key))
              dictionary.Remove(spec.Key);
            dictionary.Add(spec.Key, spec);
          }
          foreach (var spec in photoSpecs)
          {
            if (dictionary.ContainsKey(spec.Key))
              dictionary.Remove(spec.Key);
            dictionary.Add(spec.Key, spec);
          }

          this._compositeSpecifierDictionary = dictionary;
        }

        return this._compositeSpecifierDictionary;
      }
      set
      {
        if (this._compositeSpecifierDictionary != value)
        {
          this._compositeSpecifierDictionary = value;
        }
      }
    }

    [Ignore]
    public IEnumerable<Specifier> CompositeSpecifierList => this.CompositeSpecifierDictionary.Values;

    /* Interface IChildEntity */
    [Ignore]
    public int ParentId
    {
      get => this.PhotoSetId;
    }
    [Ignore]
    public IEntity Parent
    {
      get { return this.PhotoSet; }
      // Only a PhotoSet is accepted: any other value becomes null, and reading its Id then throws.
      // The id is copied so that PhotoSetId persists the link.
      set { this.PhotoSet = value as PhotoSet; PhotoSetId = this.PhotoSet.Id; }
    }
    /// <summary>
    /// Indexes into the capture set's enumeration order and returns null when i is at or beyond
    /// Count. A negative i passes the check and makes ElementAt throw.
    /// </summary>
    public IEntity GetChild(int i = 0)
    {
      IEntity item = null;
      if (this.PhotoCaptures.Count > i)
      {
        item = this.PhotoCaptures.ElementAt(i);
      }

      return item;
    }

    public IList<IEntity> Children
    {
      get
      {
        // Returns a new list on each call, so adding to or removing from it does not change
        // PhotoCaptures.
        var children = new List<IEntity>();

        children.AddRange(this.PhotoCaptures);
        return children;
      }
    }
    public void AddChild(IEntity child)
    {
      // Only PhotoCaptures are stored, and the HashSet drops equal duplicates. Any IChildEntity,
      // stored or not, still has its Parent set to this photo.
      if (child is PhotoCapture)
      {
        this.PhotoCaptures.Add((PhotoCapture)child);
      }
      if (child is IChildEntity)
      {
        ((IChildEntity)child).Parent = this;
      }
    }

    public void AddChildren(IEnumerable<IEntity> children)
    {
      foreach (var item in children)
      {
        this.AddChild(item);
      }
    }

    /// <summary>
    /// Removing and reattaching are not supported, so these four members always throw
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

    #region General Methods

    public void UpdateCode()
    {
      // Treats a current code that contains "{" as a template and replaces it with its evaluation.
      // Reading Code here can itself trigger generation.
      if (!string.IsNullOrEmpty(Code) && Code.Contains("{"))
      {
        Code = EvaluateCodeTemplateString(Code);
      }
    }

    /// <summary>
    /// Regenerates even a manually set code, using the cached specifier dictionary.
    /// </summary>
    public void RefreshCode()
    {
      Code = GenerateCode();
    }

    public string GenerateCode()
    {
      var code = "";
      code = EvaluateCodeTemplate("Photo.Code");
      Code = code;

      return code;
    }

    public string GenerateFileName()
    {
      var fileName = "";
      // Evaluates the application's photo file name setting as a code template and stores the
      // result in FileName.
      fileName = EvaluateCodeTemplateString(AppConfig.PhotoFileName);
      FileName = fileName;

      return fileName;
    }

    public string GenerateExportFileName()
    {
      var fileName = "";

      // A non-empty ExportFileName is treated as a template and evaluated with underscores kept;
      // the result then replaces it, so later calls evaluate the previous result again. Invalid
      // characters are replaced only on the fallback template path.
      if (!string.IsNullOrEmpty(this.ExportFileName))
      {
        fileName = EvaluateNameTemplateString(ExportFileName, false);
      }
      else
      {
        fileName = GetExportFileNameFromTemplate();
      }
      ExportFileName = fileName;

      return fileName;
    }

    public string GetExportFileNameFromTemplate()
    {
      var fileName = EvaluateNameTemplate("Photo.ExportFileName");
      var invalidChars = Path.GetInvalidFileNameChars();
      // Replaces every character the platform forbids in file names with '-'. For example,
      // "North/East" becomes "North-East" where '/' is invalid.
      if (fileName.IndexOfAny(invalidChars) != -1)
      {
        foreach (char ch in invalidChars)
        {
          fileName = fileName.Replace(ch, '-');
        }
      }

      return fileName;
    }

    /// <summary>
    /// These four evaluators build or reuse the merged dictionary and delegate to the Lexicon,
    /// passing this photo as context.
    /// </summary>
    public string EvaluateCodeTemplate(string templateKey)
    {
      var dict = this.CompositeSpecifierDictionary;

      return Lexicon.EvaluateCodeTemplate(this, templateKey, dict);
    }

    public string EvaluateNameTemplate(string templateKey)
    {
      var dict = this.CompositeSpecifierDictionary;

      return Lexicon.EvaluateNameTemplate(this, templateKey, dict);
    }

    public string EvaluateCodeTemplateString(string template)
    {
      var dict = this.CompositeSpecifierDictionary;
      return Lexicon.EvaluateCodeTemplateString(this, template, dict);
    }

    public string EvaluateNameTemplateString(string template, bool replaceUnderscores = true)
    {
      var dict = this.CompositeSpecifierDictionary;
      return Lexicon.EvaluateNameTemplateString(this, template, dict, replaceUnderscores);
    }

    #endregion General Methods
  }
}
