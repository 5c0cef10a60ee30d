/*
 * Registers a scene object with a tree of spatial cells. Initialize measures the object's world
 * bounds and attaches it to the cell that contains it, found from the level root. Later changes to
 * bounds, category or layers mask are reported to that cell. Initialize must run before Bounds is
 * set, since the setter uses cell.
 */
using UnityEngine;


public class LevelObject : MonoBehaviour
{
	
	protected Transform _transform;
	protected Bounds _bounds;
	protected string category;
	protected int layersMask;
	
	protected LevelCell cell;
	
	public new Transform Transform
	{
		get { return _transform; }
	}
	
	public Bounds Bounds
	{
		get { return _bounds; }
		set
		{
			_bounds = value;
			
			// check if we moved cells
			LevelCell allegedCell = cell.FindObjectContainmentCell( this );
			
			if( allegedCell != cell )
			{
				cell.DetachObject( this );
				
				cell = allegedCell;
				cell.AttachObject( this );
			}
		}
	}
	
	public string Category
	{
		get { return category; }
		set
		{
			// notify cell?
			if( cell != null ) {
				// The cell receives both the old and the new value before the field changes.
				cell.NotifyObjectCategory( this, category, value );
			}
			
			category = value;
		}
	}
	
	public int LayersMask
	{
		get { return layersMask; }
		set
		{
			// notify cell?
			if( cell != null ) {
				cell.NotifyObjectLayersMask( this, layersMask, value );
			}
			
			layersMask = value;
		}
	}
	
	public virtual bool IsMovable
	{
		get { return false; }
	}
	
	public LevelCell Cell
	{
		get { return cell; }
	}
	
	public virtual void Initialize()
	{
		// cache transform
		_transform = transform;
		
		// compute world bounds
		if( renderer != null ) {
			
			_bounds = renderer.bounds;
			
		} else if( collider != null ) {
			
			_bounds = collider.bounds;
			
		} else {
			
			// dummy bounds at same position as this gameObject
			_bounds = new Bounds( _transform.position, Vector3.zero );
		}
		
		// where do we belong?
		cell = Singleton<LevelRoot>.Instance.RootCell.FindObjectContainmentCell( this );
		cell.AttachObject( this );
	}
}
