/*
 * Declares a single Load method that receives a WidgetClassFactory.
 */
namespace Dalrilor.Runtime
{
    public interface IWidgetProvider
    {
        void Load(WidgetClassFactory factory);
    }
}
