/*
 * Base for all drawings: a Guid id and parameters, which subclasses expose under more specific
 * types.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public abstract class MediaDrawingBase
    {
        protected MediaDrawingBase(Guid id, MediaDrawingParams @params)
        {
            Id = id;
            Params = @params;
        }

        public Guid Id { get; protected set; }

        public MediaDrawingParams Params { get; protected set; }
    }
}
