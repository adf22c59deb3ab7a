namespace Guardian.PCL.Enums
{
    public enum PermissionType
    {
        Location,
        Camera,
        ReadExternalEstorage,
        WriteExternalEstorage,
        Storage
    }
}
