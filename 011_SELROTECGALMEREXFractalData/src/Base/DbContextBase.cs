/*
 * Abstract Entity Framework context that the repositories take as their database session.
 * Constructors taking an existing connection pass contextOwnsConnection false, so disposing the
 * context leaves that connection to its caller. Subclasses reach the underlying ObjectContext
 * through the IObjectContextAdapter interface, and CreateDatabaseScript returns that context's DDL
 * script for the model.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;

namespace SELROTEC.GALMEREX.Fractal.Data.Base
{
    public abstract class DbContextBase : DbContext
    {
        internal int ContextKey { get; set; }

        protected DbContextBase(String nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }

        protected DbContextBase(DbConnection existingConnection)
            : base(existingConnection, false)
        {
        }

        protected DbContextBase(DbConnection existingConnection, DbCompiledModel model)
            : base(existingConnection, model, false)
        {
        }

        protected ObjectContext ObjectContext
        {
            get { return ((IObjectContextAdapter)this).ObjectContext; }
        }

        protected virtual String CreateDatabaseScript()
        {
            return ObjectContext.CreateDatabaseScript();
        }
    }
}
