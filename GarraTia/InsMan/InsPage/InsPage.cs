/*
 * Declares void callback types for page actions that take no arguments, plus PageChangeDelegate,
 * which passes the target page number as an int.
 */
namespace InsMan.InsPage
{
    public delegate void PageChangeDelegate(int pageNo);
    public delegate void PrevPageDelegate();
    public delegate void NextPageDelegate();
    public delegate void ShutdownDelegate();
    public delegate void ClosePageDelegate();
    public delegate void HomeDelegate();
    public delegate void HiddenPageDelegate();
}
