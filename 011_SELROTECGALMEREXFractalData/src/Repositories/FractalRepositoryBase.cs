/*
 * Narrows the generic repository to FractalDbContext, so Fractal repositories gain
 * GetDatabaseName, which passes straight through to that context.
 */
using System;
using SELROTEC.GALMEREX.Fractal.Data.Base;

namespace SELROTEC.GALMEREX.Fractal.Data.Repositories
{
    public class FractalRepositoryBase<TEntity> : RepositoryBase<TEntity, FractalDbContext> where TEntity : class
    {
        protected FractalRepositoryBase(FractalDbContext fractalDbContextInternal)
            : base(fractalDbContextInternal)
        {
        }

        public String GetDatabaseName()
        {
            return DatabaseContext.GetDatabaseName();
        }
    }
}
