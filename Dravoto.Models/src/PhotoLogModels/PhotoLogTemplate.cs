/*
 * Plain property bag describing a photo log template: its identity, an assembly, class and method
 * name, a file, a photo log code to clone, a type and an optional lexicon.
 */
using Dravoto.Models.VocabularyModels;

namespace Dravoto.Models.PhotoLogModels
{
    public class PhotoLogTemplate
    {
		public int Id { get; set; }

		public string Code { get; set; }

		public string Name { get; set; }

		public string AssemblyName { get; set; }

		public string ClassName { get; set; }

		public string MethodName { get; set; }

		public string FileName { get; set; }

		public string CloneablePhotoLogCode { get; set; }

		public PhotoLogTemplateType TemplateType { get; set; }

        public int? LexiconId { get; set; }

        public virtual Lexicon Lexicon { get; set; }
    }
}
