// The Sylenex parts use the AppFrame classes (AppFramework, DomDataBase, Sp, Zip, WindowProcess, the
// window delegates and enums) by their short names.
global using Alritia.AppFrame;
global using Alritia.AppFrame.Windows;
global using reg = Alritia.Sylenex.RegistrationInfo;
