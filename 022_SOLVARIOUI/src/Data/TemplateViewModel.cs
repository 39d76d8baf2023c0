/*
 * Describes a template by id, name and preview string, with identity and ordering based only on
 * the Guid. Two instances with the same Id are equal and hash alike even if Name or Preview
 * differ.
 */
using GalaSoft.MvvmLight;
using System;
using System.Windows;

namespace SOLVARIO.UI.Data
{
    public class TemplateViewModel : ObservableObject, IComparable<TemplateViewModel>
    {
        #region Private

        private Guid _id;
        private string _name;
        private string _preview;

        #endregion

        public TemplateViewModel(Guid id, string name, string preview)
        {
            _id = id;
            _preview = preview;
            _name = name;
        }

        #region Public Properties

        public Guid Id
        {
            get { return _id; }
            set { Set("Id", ref _id, value); }
        }

        public string Name
        {
            get { return _name; }
            set { Set("Name", ref _name, value); }
        }

        public string Preview
        {
            get { return _preview; }
            set { Set("Preview", ref _preview, value); }
        }   

        #endregion      

        /// <summary>
        /// Null and objects of other types are unequal; only Id is compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj == null) return false;
            TemplateViewModel model = obj as TemplateViewModel;
            if (model == null) return false;

            return Id.Equals(model.Id);
        }

        /// <summary>
        /// The hash follows Id, which has a public setter, so Id should not change while the object
        /// is a key in a hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Orders by the Guid's own comparison, not by name; a null argument is dereferenced
        /// directly.
        /// </summary>
        public int CompareTo(TemplateViewModel other)
        {
            return Id.CompareTo(other.Id);
        }
    }
}
