namespace Wpf_Demo {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
    }
}
