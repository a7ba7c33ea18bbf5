/// <summary>
/// Pairs a method name with an argument array, which stays null when only the name is given.
/// </summary>
public class MethodMessageWrapper {
    public string name = "";
    public object[] args = null;

    public MethodMessageWrapper (
        string n
    ) {
        this.name = n;
    }

    public MethodMessageWrapper (
        string n,
        object[] a
    ) {
        this.name = n;
        this.args = a;
    }
}
