/*
 * Package-sharing account that holds the Recepient, Subject and Body strings instead of
 * credentials. The constructor stores all three as given, without checking for null or empty
 * values.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class EmailAccount : ServiceAccount
    {
        #region Constructors (1)

        public EmailAccount(Guid id, string name, string recepient, string subject, string body)
            : base(id, name)
        {
            Recepient = recepient;
            Subject = subject;
            Body = body;
        }

        #endregion Constructors

        #region Properties (4)

        public string Recepient { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public override ServiceAccountType Type => ServiceAccountType.PackageSharing;

        #endregion Properties
    }
}
