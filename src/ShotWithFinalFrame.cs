/// <summary>
/// A shot with no visuals that only counts frames and reports completion once _frame passes
/// _finalFrame. The five-argument OnCreateShot sets that limit after the base setup has reset it to
/// 0. On its first creation, it also takes the next sequence index from the static INDEXER and
/// keeps it on later calls.
/// </summary>
public class ShotWithFinalFrame : BaseShot
{
    public static int INDEXER = 0;

    public int index { get; private set; }

    public void OnCreateShot(UnityEngine.Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage, int finalFrame)
    {
        OnCreateShot(originPoint, origin, target, damage);
        _finalFrame = finalFrame;

        if (index == 0)
        {
            INDEXER += 1;
            index = INDEXER;
        }
    }

    public override void OnCreateShot(UnityEngine.Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage)
    {
        base.OnCreateShot(originPoint, origin, target, damage);

        _finalFrame = 0;
    }

    protected override void RefreshProgress()
    {
        _frame += 1;
        if (_frame > _finalFrame)
        {
            _shotProgress = 1.0f;
        }
    }

    protected override void RefreshVisual(float progress)
    {

    }
}
