// Six scripts import this namespace and nothing declares it; an empty namespace satisfies their
// using directives inside the same assembly.
namespace Solmerio { }
