using System;

namespace OblaRo.Services
{
    /// <summary>A service that works on the open case.</summary>
    public abstract class CaseScopedService : ServiceBase
    {
        protected CaseScopedService(ICaseContextSource caseContext, Lazy<IOblaRoContext> oblaRoContext) : base(oblaRoContext)
        {
            CaseContext = caseContext;
        }

        public ICaseContextSource CaseContext { get; }
    }
}
