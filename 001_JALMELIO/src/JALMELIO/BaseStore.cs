namespace JALMELIO
{
    /// <summary>
    /// Base of the preference store: the singleton slot is typed by TStore while TInstance names the
    /// class actually created (which exposes its own typed Instance). It carries the refresh token
    /// that BaseAuthStore reads through the preference store; a subclass that persists it overrides
    /// refreshToken.
    /// </summary>
    public abstract class BaseStore<TStore, TInstance> : BaseStore<TStore>
        where TStore : BaseStore<TStore>
        where TInstance : class
    {
        protected string _refreshToken;

        public virtual string refreshToken
        {
            get { return _refreshToken; }
            set { _refreshToken = value; }
        }
    }
}
