/*
 * Abstract controller base that fixes the item type to SkinPart and passes its dependency on to
 * BaseCtrl.
 */
namespace Content.Scritps.Ctrl.ItemCtrl
{
    public abstract class SkinPartCtrl : BaseCtrl
    {
        public SkinPartCtrl(BaseCtrl dependency) : base(dependency)
        {
        }

        public override ItemType itemType => ItemType.SkinPart;
    }
}
