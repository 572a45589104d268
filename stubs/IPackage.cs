// Stand-in for SimpleInjector.Packaging's IPackage, which the registry does not serve:
// a package registers its services in the container.
namespace SimpleInjector.Packaging
{
    public interface IPackage
    {
        void RegisterServices(Container container);
    }
}
