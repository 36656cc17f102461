/// <summary>
/// Holds a company's name, time zone, website and SMS flag in the companies table, with the base
/// entity handling storage.
/// </summary>
public class Company : BaseEntity {
	public Company() {
		tableName = "companies";
	}
	
	public string name { get; set; }
	public string time_zone { get; set; }
	public string website_url { get; set; }
	public int is_sms_enabled { get; set; }

	/**
	 * Find the local record
	 */
	public override BaseEntity findLocalRecord<T>(string where = null) {
		return base.findLocalRecord<Company>(where);
	}
}
