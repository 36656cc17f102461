/*
 * Maps rows of the action_points table onto BaseEntity's reflection-driven storage, so each public
 * property below, besides the inherited ones, becomes a column.
 */
using UnityEngine;

public class ActionPoint : BaseEntity {

    public ActionPoint() {

        tableName = "action_points";

    }

    public int quantity { get; set; }
    public int user_id { get; set; }
    public string reason { get; set; }
    public int time_stamp { get; set; }
    /*********************************
	 * Database Methods
	 *********************************/
    public override BaseEntity findLocalRecord<T>(string where) {

        return base.findLocalRecord<ActionPoint>(where);

    }

}
