namespace EscapeSystem
{
    /// <summary>
    /// A tappable object of an up object (an item's close-up over the scene).
    /// </summary>
    public class UpObjEvent : BgObjEvent { }
}
