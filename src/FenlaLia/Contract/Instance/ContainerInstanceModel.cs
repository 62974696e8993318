/*
 * Holds a container's string id and integer instance type; both are set once by the constructor,
 * and only code inside the class can change them.
 */
namespace FenlaLia.Contract.Instance
{
    public class ContainerInstanceModel
    {
        public ContainerInstanceModel(string id, int instanceType)
        {
            this.id = id;
            this.instanceType = instanceType;
        }

        public string id { get; private set; }
        public int instanceType { get; private set; }
    }
}
