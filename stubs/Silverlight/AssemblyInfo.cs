// Stand-in for the Silverlight runtime (System.Windows and its namespaces): only the types and
// members that the project calls, with plain behaviour; nothing is drawn or laid out.
