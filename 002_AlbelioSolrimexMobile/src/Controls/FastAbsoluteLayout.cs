/*
 * AbsoluteLayout whose measure invalidation runs the base behavior, then writes a console line;
 * two child hooks answer false for any child.
 */
namespace Albelio.Solrimex.Mobile.Controls;

public class FastAbsoluteLayout : AbsoluteLayout
{
    public FastAbsoluteLayout()
    {
    }


    protected bool ShouldInvalidateOnChildAdded(View child)
    {
        return false;
    }

    protected bool ShouldInvalidateOnChildRemoved(View child)
    {
        return false;
    }

    protected override void InvalidateMeasure()
    {
        base.InvalidateMeasure();
        // Runs after the base call.
        System.Console.WriteLine("InvalidateMeasure");
    }
}
