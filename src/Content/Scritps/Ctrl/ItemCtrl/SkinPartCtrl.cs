namespace Content.Scritps.Ctrl.ItemCtrl
{
    /// <summary>
    /// This controller only supplies itemType and passes the dependency to BaseCtrl.
    /// </summary>
    public abstract class SkinPartCtrl : BaseCtrl
    {
        public SkinPartCtrl(BaseCtrl dependency) : base(dependency)
        {
        }

        /// <summary>
        /// Getter-only with no initializer, so it always returns ItemType's default value.
        /// </summary>
        public override ItemType itemType { get; }
    }
}
