/*
 * Turns stored service accounts into AccountViewModel rows for display. The ServiceAccount
 * overload dispatches on the runtime type to one overload per account kind, and each of those
 * fills the id, name, a login or email, an Info line and the account's runtime type.
 */
using System;
using SOLVARIO.Common.Data;
using SOLVARIO.UI.Data;

namespace BelreVia.Metro.Models
{
    public static class ModelMapper
    {
        /// <summary>
        /// Type tests run top to bottom and the first match wins, so a subclass listed after its
        /// base would reach the base's overload. A null entity or an unlisted account type throws
        /// NotSupportedException.
        /// </summary>
        public static AccountViewModel ToViewModel(this ServiceAccount entity)
        {
            if (entity is DropboxAccount) return ToViewModel(entity as DropboxAccount);
            if (entity is EasyDitaAccount) return ToViewModel(entity as EasyDitaAccount);
            if (entity is ConfluenceAccount) return ToViewModel(entity as ConfluenceAccount);
            if (entity is EmailAccount) return ToViewModel(entity as EmailAccount);
            if (entity is ImageShackAccount) return ToViewModel(entity as ImageShackAccount);
            if (entity is HowToAccount) return ToViewModel(entity as HowToAccount);
            if (entity is WordPressAccount) return ToViewModel(entity as WordPressAccount);
            if (entity is SharePointAccount) return ToViewModel(entity as SharePointAccount);
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// No login is passed here; Info carries the root upload path.
        /// </summary>
        public static AccountViewModel ToViewModel(this DropboxAccount entity)
        {
            return new AccountViewModel(entity.Id, entity.Name, string.Empty)
                       {
                           Info = entity.RootUploadPath,
                           AccountType = entity.GetType()
                       };
        }

        /// <summary>
        /// Only the host is kept, dropping scheme and path; Uri's constructor throws if Endpoint is
        /// null or not an absolute URI.
        /// </summary>
        public static AccountViewModel ToViewModel(this EasyDitaAccount entity)
        {
            return new AccountViewModel(entity.Id, entity.Name, entity.Login)
            {
                Info = new Uri(entity.Endpoint).Host, 
                AccountType = entity.GetType()
            };
        }

        /// <summary>
        /// Unlike the host-only accounts, Info keeps the whole endpoint URI as Uri normalizes it,
        /// for example with a lowercased scheme and host.
        /// </summary>
        public static AccountViewModel ToViewModel(this ConfluenceAccount entity)
        {
            return new AccountViewModel(entity.Id, entity.Name, entity.Login)
            {
                Info = new Uri(entity.Endpoint).ToString(),
                AccountType = entity.GetType()
            };
        }

        /// <summary>
        /// Info shows the email subject rather than an endpoint.
        /// </summary>
        public static AccountViewModel ToViewModel(this EmailAccount entity)
        {
            return new AccountViewModel(entity.Id, entity.Name, string.Empty)
                       {
                           Info = entity.Subject,
                           AccountType = entity.GetType()
                       };
        }

        /// <summary>
        /// Shows the account email in the login slot and leaves Info unset.
        /// </summary>
        public static AccountViewModel ToViewModel(this ImageShackAccount entity)
        {
            return new AccountViewModel(entity.Id, entity.Name, entity.Email)
            {
                AccountType = entity.GetType()
            };
        }

        public static AccountViewModel ToViewModel(this HowToAccount entity)
        {
            return new AccountViewModel(entity.Id, entity.Name, entity.Login)
            {
                Info = new Uri(entity.Endpoint).ToString(),
                AccountType = entity.GetType()
            };
        }

        public static AccountViewModel ToViewModel(this WordPressAccount entity)
        {
            return new AccountViewModel(entity.Id, entity.Name, entity.Login)
            {
                Info = new Uri(entity.Endpoint).ToString(),
                AccountType = entity.GetType()
            };
        }

        public static AccountViewModel ToViewModel(this SharePointAccount entity)
        {
            return new AccountViewModel(entity.Id, entity.Name, entity.Login)
            {
                Info = new Uri(entity.Endpoint).Host, 
                AccountType = entity.GetType()
            };
        }
    }
}
