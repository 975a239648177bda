/*
 * Wraps a transaction begun on the session's current resource; disposing it before Commit or
 * Rollback rolls back first, so a using block that exits early, e.g. by an exception, undoes its
 * work.
 */
using System;
using System.Data.Common;
using System.Data;

namespace MicroDal
{
    public class TransactionalScope : IDisposable
    {
        private DbTransaction _tx;
        private bool _committed;
        private bool _rolledback;

        internal TransactionalScope(DataSession session, IsolationLevel isolationLevel)
        {
             // Under OLE DB this throws NotImplementedException, since that resource has no
             // transactions.
             _tx = session.CurrentResource.GetTransaction(isolationLevel);
        }

        public void Commit()
        {
            _tx.Commit();
            _committed = true;
        }

        public void Rollback()
        {
            _tx.Rollback();
            _rolledback = true;
        }
        
        public void Dispose()
        {
            if (_tx != null)
            {
                if(IsOpen)
                    Rollback();

                _tx.Dispose();
            }
        }

        public bool IsOpen
        {
            get { return !_committed && !_rolledback; }
        }
    }
}
