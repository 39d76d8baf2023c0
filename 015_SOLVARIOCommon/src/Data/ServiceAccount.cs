/*
 * Common base for service accounts. It holds an Id that only the constructor or subclasses may
 * change, a freely renamable Name, and an abstract Type that each subclass fixes.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public abstract class ServiceAccount
    {
        #region Constructors (1)

        protected ServiceAccount(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        #endregion Constructors

        #region Properties (3)

        public abstract ServiceAccountType Type { get; }

        public Guid Id { get; protected set; }

        public string Name { get; set; }

        #endregion Properties
    }
}
