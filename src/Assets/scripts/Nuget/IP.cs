/*
 * Declares OperationToken, a cancellation-style token whose methods do nothing and which never
 * reports a cancellation request.
 */
namespace IP 
{
    public class OperationToken
    {
        private OperationToken() { }

        public void Cancel() { }
        public void CancelAfter(int millisecondsDelay) { }

        public bool IsCancellationRequested { get { return false; } }

        public void Dispose() { }
    }
}
