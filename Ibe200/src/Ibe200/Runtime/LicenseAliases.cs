// The components import both System.ComponentModel and Ibe200.Database at the same level, and both
// namespaces hold a LicenseManager and a LicenseException; these aliases pick the engine's.
global using LicenseManager = Ibe200.Database.LicenseManager;
global using LicenseException = Ibe200.Database.LicenseException;
