/*
 * Bindable account record. Each setter goes through MvvmLight's Set, which stores the value and
 * raises PropertyChanged under the given name only when the new value differs from the old one.
 */
using System;
using GalaSoft.MvvmLight;

namespace SOLVARIO.UI.Data
{
    public class AccountViewModel : ObservableObject
    {
        private Guid _id;
        private string _name;
        private string _userName;
        private string _info;
        private Type _accountType;

        public AccountViewModel()
        {
        }

        /// <summary>
        /// Assigns the fields directly, so no change notifications fire during construction; Info
        /// and AccountType stay null.
        /// </summary>
        public AccountViewModel(Guid id, string name, string userName)
        {
            _id = id;
            _name = name;
            _userName = userName;
        }

        public Guid Id
        {
            get { return _id; }
            set
            {
                this.Set("Id", ref _id, value);
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                this.Set("Name", ref _name, value);
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                this.Set("UserName", ref _userName, value);
            }
        }

        public string Info
        {
            get { return _info; }
            set
            {
                this.Set("Info", ref _info, value);
            }
        }

        public Type AccountType
        {
            get { return _accountType; }
            set
            {
                // AccountType holds a System.Type rather than an instance; as with the other
                // setters, the name passed to Set must match the property name or bound views miss
                // the update.
                this.Set("AccountType", ref _accountType, value);
            }
        }
    }
}
