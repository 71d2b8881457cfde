/*
 * Extends EntityViewModel for entities that also have a code and a name. InnerNamedEntity casts
 * the stored entity, which the constructor fills with an INamedEntity. Code is read-only, while
 * Name writes through to the wrapped entity.
 */
using System;

using System.Runtime.CompilerServices;

using Dravoto.Models.Lib;

namespace Dravoto.SelteNor.ViewModels
{
    public class NamedEntityViewModel : EntityViewModel, INamedEntity
    {
        protected INamedEntity InnerNamedEntity
        {
            get { return (INamedEntity)InnerEntity; }
            set { InnerEntity = value; }
        }

        public string Code
        {
            get { return InnerNamedEntity.Code; }
            set { throw new NotSupportedException(); }
        }

        public string Name
        {
            get { return InnerNamedEntity.Name; }
            set {
                // Writes the new value and raises "Name" only when the text differs, compared by
                // string equality.
                if (InnerNamedEntity.Name != value)
                {
                    InnerNamedEntity.Name = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public NamedEntityViewModel(INamedEntity entity)
            : base(entity)
        {
        }
    }
}
