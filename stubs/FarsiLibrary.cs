// Stand-in for FarsiLibrary, a third-party Windows Forms control library (Persian calendar and
// date controls) that no package registry here serves. Database.cs imports FarsiLibrary.Win but
// calls nothing in it, so this file only declares that namespace for the build.
namespace FarsiLibrary.Win
{
}
