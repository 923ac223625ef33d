using System.Runtime.CompilerServices;

// The rule tests in tests/ check the model's internal state (pending changes, loaded tags and media).
[assembly: InternalsVisibleTo("Tests")]
