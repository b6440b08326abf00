using Xamarin.Forms.Xaml;

// Every XAML file is compiled by XamlC at build time.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
