/*
 * A ladder of entity contracts: IEntity gives Id, ICodedEntity adds Code, and INamedEntity adds
 * Name. Address, Customer and the named job models implement these. IChildEntity and IParentEntity
 * describe parent-child links, which none of the model classes here implement. CaptureEventType
 * sits here as well.
 */
using System.Collections.Generic;

namespace Dravoto.Models.Lib
{
    /// <summary>
    /// In the model tables, Id is the SQLite-net AutoIncrement key, so it stays 0 until the row is
    /// inserted.
    /// </summary>
    public interface IEntity
    {
        int Id { get; set; }
    }

    public interface IChildEntity : IEntity
    {
        int ParentId { get; }
        IEntity Parent { get; set; }

        void AddTo(IParentEntity parent);

        void RemoveFrom(IParentEntity parent);
    }

    public interface IParentEntity : IEntity
    {
        IEntity GetChild(int i = 0);

        IList<IEntity> Children { get; }

        void AddChild(IEntity child);

        void AddChildren(IEnumerable<IEntity> children);

        void RemoveChild(IEntity child);

        void RemoveChildren(ICollection<IEntity> children);
    }

    public interface ICodedEntity : IEntity
    {
        string Code { get; set; }
    }

    public interface INamedEntity : ICodedEntity
    {
        string Name { get; set; }
    }

    public enum CaptureEventType
    {
        Undefined = 0,
        ImageCapture = 1,
        /// <summary>
        /// Image and ImageCapture share the value 1, and ExceptionCapture and NoCapture share 2.
        /// ToString on such a value may return either name.
        /// </summary>
        Image = ImageCapture,
        NoCapture = 2,
        ExceptionCapture = NoCapture,
        DataCapture = 3,
        UserUpload = 4,
        AmendCapture = 5,
        NoteAdded = 6
    }
}
