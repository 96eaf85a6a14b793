using Xamarin.Forms.Xaml;

// Every XAML file is compiled at build time (XamlC) unless its class says otherwise.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
