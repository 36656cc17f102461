/*
 * Base for a tile that shows one entity in an iGUI list box or scroll view. initialize stores the
 * target and entity, names the tile from a shared counter, parents and sizes it, and handles the
 * sync icon. It then passes args to the subclass's Begin. onRecycle swaps only the entity, and
 * onBegin lets a subclass notify one listener.
 */
using UnityEngine;
using iGUI;

[RequireComponent( typeof( SizeByScreenHeight ) )]
public abstract class ListBoxPrefabTile : MonoBehaviour
{
	public BaseEntity entity = null;
	protected string prefabPath = null;
	protected object[] args = null;
	protected iGUIListBox listBox = null;
	protected iGUIScrollView scrollView = null;
	public iGUIContainer container = null;
	public iGUIContainer syncIcon = null;
	public int index = -1;
	/// <summary>
	/// Shared by every tile and incremented on each initialize. For example, the third tile
	/// initialized gets index 2 and a name starting "2-" followed by the entity's type name.
	/// </summary>
	static int nextIndex = 0; // This is mostly to ensure that no two tiles share a name.
	protected static int maxOffScreenTiles = 3; // Set the amount of tiles that are off screen to 3.
	
	public event OnBegin onBegin;
	public delegate void OnBegin( ListBoxPrefabTile tile );
	
	public virtual void initialize( iGUIListBox listBox, BaseEntity entity, object[] args )
	{
		this.entity = entity;
		this.listBox = listBox;
		this.args = args;

		container = GetComponent<iGUIContainer>();
		index = nextIndex++;
		name = index + "-" + entity.GetType();
		transform.parent = listBox.transform;

		SizeByScreenHeight sizeByScreenHeight = GetComponent<SizeByScreenHeight>();
		
		if( sizeByScreenHeight != null )
			sizeByScreenHeight.setNewHeight();

		// The icon is removed at once when requires_forward_sync is 0. Otherwise it is removed
		// when the entity's forward sync either succeeds or fails.
		if( syncIcon != null )
		{
			if( entity.requires_forward_sync == 0 )
				removeSyncIcon();
			else
			{
				entity.onForwardSyncSuccess += ( a )=>
				{
					removeSyncIcon();
				};
				
				entity.onForwardSyncFail += ( a, error )=>
				{
					removeSyncIcon();
				};
			}
		}
		
		// With null args, Begin gets a one-element array holding null, so args[0] can be read. The
		// scroll-view overload passes args unchanged, possibly null.
		Begin( args == null ? new object[1] : args );
	}

	public virtual void initialize( iGUIScrollView scrollView, BaseEntity entity, object[] args )
	{
		this.entity = entity;
		this.scrollView = scrollView;
		this.args = args;
		
		container = GetComponent<iGUIContainer>();
		index = nextIndex++;
		name = index + "-" + entity.GetType();
		transform.parent = scrollView.transform;
		
		SizeByScreenHeight sizeByScreenHeight = GetComponent<SizeByScreenHeight>();
		
		if( sizeByScreenHeight != null )
			sizeByScreenHeight.setNewHeight();
		
		// An entity whose type is exactly BaseEntity stops here, so no sync icon handling is done
		// and Begin is never called.
		if( entity.GetType() == typeof( BaseEntity ) )
			return; // HACK: This is to bypass blank entities.
		
		if( syncIcon != null )
		{
			if( entity.requires_forward_sync == 0 )
				removeSyncIcon();
			else
			{
				entity.onForwardSyncSuccess += ( a )=>
				{
					removeSyncIcon();
				};
				
				entity.onForwardSyncFail += ( a, error )=>
				{
					removeSyncIcon();
				};
			}
		}
		
		Begin( args );
	}

	public virtual void initialize( iGUIListBox listBox, BaseEntity entity )
	{
		// Passes null args, which become a one-element array before Begin.
		initialize( listBox, entity, null );
	}
	
	public void setPrefabPath( string path )
	{
		prefabPath = path;
	}

	/// <summary>
	/// Only the entity changes. Index, name and the sync handlers subscribed to the earlier entity
	/// stay as initialize left them.
	/// </summary>
	public virtual void onRecycle( BaseEntity entity )
	{
		this.entity = entity;
	}

	public void setOnBeginHandler( OnBegin handler )
	{
		// Replaces any existing handler instead of adding to it.
		onBegin = handler;
	}

	protected void triggerOnBeginHandler()
	{
		if( onBegin != null )
			onBegin( this );
	}
	
	private void removeSyncIcon()
	{
		try
		{
			if( syncIcon == null )
				return;
			
			syncIcon.enabled = false;
			
			// Once destroyed, syncIcon compares equal to null under Unity's equality, so a later
			// call returns early. Errors are only logged.
			DestroyImmediate( syncIcon.gameObject, true );
		}
		catch( System.Exception e )
		{
			Debug.Log( e.Message );
		}
	}

	protected abstract void Begin( object[] args );
}
