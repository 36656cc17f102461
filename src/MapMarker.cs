/// <summary>
/// Stores a map marker in map_markers, holding a contact, a user, latitude and longitude as floats,
/// and notes. Lookups search as MapMarker.
/// </summary>
public class MapMarker : BaseEntity {
    public int contact_id { get; set; }
    
    public int user_id { get; set; }
    
    public float latitude { get; set; }
    
    public float longitude { get; set; }
    
    public string notes { get; set; }

    public MapMarker() {
        tableName = "map_markers";
    }

    public override BaseEntity findLocalRecord < T > (string where)
    {
        return base.findLocalRecord < MapMarker > (where);
    }
}
