/*
 * Serialises async work with a one-slot semaphore and cancellation tokens from the base token
 * source, and exposes IsBusy as a notifying property. A caller awaits a token, does its work, and
 * then calls Release with that same token.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Models
{
    public class AutoTaskLock : AutoTokenSource, INotifier
    {
        protected readonly SemaphoreSlim m_sem = new SemaphoreSlim(1, 1);

        public bool IsBusy { get; protected set; }

        public async Task<CancellationToken> AwaitNewToken()
        {
            await m_sem.WaitAsync();
            var token = NextToken();
            OnBusy(true);
            OnPropertyChanged(nameof(IsBusy));
            return token;
        }
        /// <summary>
        /// The token is taken before the wait. If it is cancelled while queued, AwaitToken gives
        /// the slot back at once and leaves IsBusy unchanged.
        /// </summary>
        public async Task<CancellationToken> AwaitNextToken()
        {
            var token = NextToken();
            await AwaitToken(token);
            return token;
        }
        public async Task AwaitToken(CancellationToken token)
        {
            await m_sem.WaitAsync();
            if (token.IsCancellationRequested)
            {
                m_sem.Release();
                return;
            }
            OnBusy(true);
        }
        /// <summary>
        /// The semaphore is released whatever the token's state, but IsBusy is cleared only for an
        /// uncancelled token. The return value tells which case happened.
        /// </summary>
        public bool Release(CancellationToken token)
        {
            var result = !token.IsCancellationRequested;
            if (result)
            {
                OnBusy(false);
            }
            m_sem.Release();
            return result;
        }

        protected void OnBusy(bool busy)
        {
            IsBusy = busy;
            OnPropertyChanged(nameof(IsBusy));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string memberName = null)
        {
            if (string.IsNullOrEmpty(memberName))
            {
                return;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
