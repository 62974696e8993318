namespace Dratavo.Common.Base
{
    /// <summary>
    /// How a <see cref="BaseModel"/> forwards property changes of the entities it watches: OptOut
    /// forwards unmapped names unchanged, OptIn only the mapped ones, OneToMany as OptOut with
    /// one source mapped to several names.
    /// </summary>
    public enum PropertyMapMode
    {
        OptOut,
        OptIn,
        OneToMany
    }
}
