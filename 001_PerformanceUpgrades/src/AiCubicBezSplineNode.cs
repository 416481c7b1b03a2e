/*
 * Builds and rebuilds the roadside prop objects for one section of an AiSpline, in edit mode as
 * well as play mode. Awake caches the parent's AiSpline, which every other member reads, so the
 * node must sit directly under an object carrying that component. PopulateProps destroys the
 * previous props parent and makes a new one under the "z_unmerged" object beside the spline. It
 * then places fixed-spacing and random-spacing props along the first lane (left) and last lane
 * (right) of section index. GetNextPrefabFromList picks the prefab for each placement, and
 * UpdatePropPrefabs swaps existing instances for fresh copies of current prefabs while keeping
 * their placement.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode()]
public class AiCubicBezSplineNode : MonoBehaviour {

	/// <summary>
	/// Section number within each lane's spline; Length clamps it to the main lane's range, while
	/// PopulateProps returns early when it is past the first lane's sections.
	/// </summary>
	public int index;
	public bool Reversed;
	public GameObject forwardTangent;
	public GameObject backTangent;
	public PropSet _propSet;
	public GameObject _propsParent;
	/// <summary>
	/// Distances trimmed from each side's section length before props are spaced.
	/// </summary>
	public float startPropOffset;
	public float endPropOffset;
	/// <summary>
	/// When false, PopulateProps still destroys the existing props but creates none.
	/// </summary>
	public bool _populateProps = true;
	private AiSpline _aiSpline;
	/// <summary>
	/// Shuffled index order for the RandomRepeat method; it is rebuilt whenever a caller's cursor
	/// is 0 and is shared by every list passed in.
	/// </summary>
	private int[] randomRepeatSet;
	
	
	public AiCubicBezSplineNode()
	{
		
	}
	
	void Awake()
	{
		Initialize();
	}
	
	private void Initialize()
	{
		_aiSpline = transform.parent.GetComponent<AiSpline>();
	}
	

	
	public float Length
	{
		get
		{
			// Clamping keeps an out-of-range index usable, e.g. index 7 on a 5-section lane reads
			// section 4.
			return _aiSpline.MainLane.Spline.sections[Mathf.Clamp(index, 0, _aiSpline.MainLane.Spline.sections.Count - 1)].Length;
		}
	}
	
	public void PopulateProps()
	{
		// Without lanes there are no sidewalk splines to place along.
		if (_aiSpline.Lanes.Length == 0)
		{
			return;
		}
		
		int lastPrefabIndex = 0; 
		if (Length == 0f)
		{
			EB.Debug.LogWarning("Cannot populate props on segment: " + this.name + " with length 0.0f");
			return;
		}
		if (_propsParent != null)
		{
			Object.DestroyImmediate(_propsParent);
			Debug.Log("Destroying existing props parent object for node: " + this.name);
		}
		
		// Checked after the destroy so that switching population off clears old props.
		if (!_populateProps) return;
		
		Debug.Log ("Creating new object 'Props_" + this.name + "'");
		_propsParent = new GameObject("Props_" + this.name);
		
		// The new parent hangs under the object named exactly "z_unmerged" beneath the spline's
		// parent, with zeroed local rotation and position.
		Transform unmerged = EB.Util.GetObjectExactMatch(_aiSpline.transform.parent.gameObject, "z_unmerged").transform;
		
		_propsParent.transform.parent = unmerged;
		_propsParent.transform.localEulerAngles = Vector3.zero;
		_propsParent.transform.localPosition = Vector3.zero;
		
		// Past the left lane's last section, the new parent is left empty.
		if (index > _aiSpline.Lanes[0].Spline.sections.Count - 1) return;
		
		// Usable length per side is the section length minus both offsets, e.g. a 100-long section
		// with offsets 5 and 5 gives 90.
		float leftSidewalkLength = _aiSpline.Lanes[0].Spline.sections[index].Length - startPropOffset - endPropOffset;
		float rightSidewalkLength = _aiSpline.Lanes[_aiSpline.Lanes.Length - 1].Spline.sections[index].Length - startPropOffset - endPropOffset;
		
		
		GameObject go;
		foreach(PropSet.FixedSidewalkProp prop in _propSet.FixedSidewalkProps)
		{
			// The cursor restarts for each prop entry but carries from the left loop into the
			// right loop, so InOrder and RandomRepeat continue their sequence across sides.
			lastPrefabIndex = 0;
			
			// Count is the mean of both side lengths over the requested spacing, truncated and
			// capped at 100. E.g. left 90, right 110, spacing 20 gives 5; the loops start at i =
			// 1, so each side gets at most 4 props, 18 apart on the left.
			int numProps = Mathf.Clamp((int)((leftSidewalkLength + rightSidewalkLength) / 2.0f / prop.AverageDistanceBetweenProps), 0, 100);
			float distanceBetweenProps = leftSidewalkLength / numProps;
			
			if (!prop.SkipLeftProps)
			for(int i = 1; i < numProps; i++)
			{
				go = prop.Prefab;
				bool usePrefab = true;
				switch(prop.PlacementFrequency)
				{
				case PropSet.Frequency.UseAll:
					break;
				case PropSet.Frequency.Alternate:
					// Alternate keeps odd i on the left and even i on the right, so the two sides
					// stagger.
					if (i % 2 == 0) usePrefab = false;
					break;
				}
				if (usePrefab)
				{
					if (prop.PrefabList != null && prop.PrefabList.Length > 0)
					{
						go = GetNextPrefabFromList(prop.PrefabList, prop.ListPopulationMethod, ref lastPrefabIndex);
					}
					// A null prefab skips only this slot.
					if (go == null) continue;
					GameObject instance = (GameObject)GameObject.Instantiate(go);
					instance.transform.parent = _propsParent.transform;
					
					// E.g. offset 5, spacing 18, i = 1 and usable length 90 give t = 23 / 90 ≈
					// 0.256.
					float t = (startPropOffset + i * distanceBetweenProps) / leftSidewalkLength;
					instance.transform.position = _aiSpline.Lanes[0].Spline.sections[index].Interp(t);
					// The difference between the points at t + 0.01 and t approximates the spline
					// tangent, so the prop faces along the lane.
					instance.transform.forward = _aiSpline.Lanes[0].Spline.sections[index].Interp(t + 0.01f) - _aiSpline.Lanes[0].Spline.sections[index].Interp(t);;
					
					// Moving along the instance's own negative x shifts it sideways off the lane;
					// the right side uses positive x.
					instance.transform.position = instance.transform.TransformPoint(new Vector3(-prop.DistanceFromEdgeOfSidewalk, 0.0f, 0.0f));
					
					if (prop.OnlyRotateY)
					{
						// Drops pitch and roll, keeping only the heading.
						instance.transform.eulerAngles = new Vector3(0.0f, instance.transform.eulerAngles.y, 0.0f);
					}
					
					// Offset about local up; the right side negates its value so the two sides
					// mirror.
					instance.transform.RotateAround(instance.transform.position, instance.transform.up, prop.RotationOffsetForLeftSide);
					
					// Height is added in world Y after all rotation.
					instance.transform.position += new Vector3(0.0f, prop.HeightAdjustment, 0.0f);
				}
			}
			
			distanceBetweenProps = rightSidewalkLength / numProps;
			
			//right side
			if (!prop.SkipRightProps)
			for(int i = 1; i < numProps; i++)
			{
				go = prop.Prefab;
				bool usePrefab = true;
				switch(prop.PlacementFrequency)
				{
				case PropSet.Frequency.UseAll:
					break;
				case PropSet.Frequency.Alternate:
					if (i % 2 == 1) usePrefab = false;
					break;
				}
				if (usePrefab)
				{
					if (prop.PrefabList != null && prop.PrefabList.Length > 0)
					{
						go = GetNextPrefabFromList(prop.PrefabList, prop.ListPopulationMethod, ref lastPrefabIndex);
					}
					if (go == null) continue;
					GameObject instance = (GameObject)GameObject.Instantiate(go);
					instance.transform.parent = _propsParent.transform;
					
					float t = (startPropOffset + i * distanceBetweenProps) / rightSidewalkLength;
					instance.transform.position = _aiSpline.Lanes[_aiSpline.Lanes.Length - 1].Spline.sections[index].Interp(t);
					instance.transform.forward = _aiSpline.Lanes[_aiSpline.Lanes.Length - 1].Spline.sections[index].Interp(t + 0.01f) - _aiSpline.Lanes[_aiSpline.Lanes.Length - 1].Spline.sections[index].Interp(t);;

					instance.transform.position = instance.transform.TransformPoint(new Vector3(prop.DistanceFromEdgeOfSidewalk, 0.0f, 0.0f));

					if (prop.OnlyRotateY)
					{
						instance.transform.eulerAngles = new Vector3(0.0f, instance.transform.eulerAngles.y, 0.0f);
					}
					
					instance.transform.RotateAround(instance.transform.position, instance.transform.up, -prop.RotationOffsetForRightSide);
					
					instance.transform.position += new Vector3(0.0f, prop.HeightAdjustment, 0.0f);
				}
			}
		}
		
		
		
		
		
		//random
		foreach(PropSet.RandomSidewalkProp prop in _propSet.RandomSidewalkProps)
		{
			lastPrefabIndex = 0;
			
			// The single Prefab is used unless PrefabList has entries, in which case every
			// placement draws from the list.
			go = prop.Prefab;
			
			//left side
			if (!prop.SkipLeftProps)
			{
				float pos = startPropOffset;
				
				// Steps forward by a random gap between the min and max distances. A step that
				// overshoots the usable length places nothing, and with a non-negative
				// endPropOffset the loop then ends.
				while(pos < leftSidewalkLength - endPropOffset)
				{
					float d = Random.Range(prop.MinDistanceBetweenProps, prop.MaxDistanceBetweenProps);
					pos += d;
					if (pos > leftSidewalkLength) continue;
					
					if (prop.PrefabList.Length > 0)
					{
						go = GetNextPrefabFromList(prop.PrefabList, prop.ListPopulationMethod, ref lastPrefabIndex);
					}
					if (go == null) continue;
						
					GameObject instance = (GameObject)GameObject.Instantiate(go);
					instance.transform.parent = _propsParent.transform;
					
					// No separate offset term is added because pos already started at
					// startPropOffset.
					float t = pos / leftSidewalkLength;
					instance.transform.position = _aiSpline.Lanes[0].Spline.sections[index].Interp(t);
					instance.transform.forward = _aiSpline.Lanes[0].Spline.sections[index].Interp(t + 0.01f) - _aiSpline.Lanes[0].Spline.sections[index].Interp(t);;
					
					instance.transform.position = instance.transform.TransformPoint(new Vector3(-Random.Range(prop.MinDistanceFromEdgeOfSidewalk, prop.MaxDistanceFromEdgeOfSidewalk), 0.0f, 0.0f));
					
					if (prop.RandomRotation) 
					{
						if (prop.OnlyRotateY)
						{
							// With OnlyRotateY the heading is replaced by a whole degree from 0 to
							// 359, discarding the spline direction; otherwise a random turn about
							// local up is added to it.
							instance.transform.eulerAngles = new Vector3(0.0f, (float)Random.Range(0,360),0.0f);
						}
						else
						{
							instance.transform.RotateAround(instance.transform.position, instance.transform.up, Random.Range(0, 360));
						}
					}
				
					// A further random offset from the left-side range is then added.
					instance.transform.RotateAround(instance.transform.position, instance.transform.up, Random.Range(prop.MinRotationOffsetForLeftSide, prop.MaxRotationOffsetForLeftSide));
					
					instance.transform.position += new Vector3(0.0f, prop.HeightAdjustment, 0.0f);
				}
			}
				
			//right side
			if (!prop.SkipRightProps)
			{
				float pos = startPropOffset;
				
				while(pos < rightSidewalkLength - endPropOffset)
				{
					float d = Random.Range(prop.MinDistanceBetweenProps, prop.MaxDistanceBetweenProps);
					pos += d;
					if (pos > rightSidewalkLength) continue;
					
					if (prop.PrefabList.Length > 0)
					{
						go = GetNextPrefabFromList(prop.PrefabList, prop.ListPopulationMethod, ref lastPrefabIndex);
					}
					if (go == null) continue;
						
					GameObject instance = (GameObject)GameObject.Instantiate(go);
					instance.transform.parent = _propsParent.transform;
					
					float t = pos / rightSidewalkLength;
					instance.transform.position = _aiSpline.Lanes[_aiSpline.Lanes.Length - 1].Spline.sections[index].Interp(t);
					instance.transform.forward = _aiSpline.Lanes[_aiSpline.Lanes.Length - 1].Spline.sections[index].Interp(t + 0.01f) - _aiSpline.Lanes[_aiSpline.Lanes.Length - 1].Spline.sections[index].Interp(t);;
					
					instance.transform.position = instance.transform.TransformPoint(new Vector3(Random.Range(prop.MinDistanceFromEdgeOfSidewalk, prop.MaxDistanceFromEdgeOfSidewalk), 0.0f, 0.0f));

					if (prop.RandomRotation) 
					{
						if (prop.OnlyRotateY)
						{
							instance.transform.eulerAngles = new Vector3(0.0f, (float)Random.Range(0,360),0.0f);
						}
						else
						{
							instance.transform.RotateAround(instance.transform.position, instance.transform.up, Random.Range(0, 360));
						}
					}
				
					// Unlike the fixed loop, the right-side offset is not negated here.
					instance.transform.RotateAround(instance.transform.position, instance.transform.up, Random.Range(prop.MinRotationOffsetForRightSide, prop.MaxRotationOffsetForRightSide));
					
					instance.transform.position += new Vector3(0.0f, prop.HeightAdjustment, 0.0f);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns one prefab from list, advancing the caller's cursor lastIndex. InOrder wraps the
	/// cursor to 0 at the list length, so 3 entries yield 0,1,2,0,... Random ignores the cursor.
	/// RandomRepeat builds a new shuffle when the cursor is 0 and walks it, so each prefab appears
	/// once per cycle; e.g. shuffle [2,0,1] yields entries 2, 0 and 1 before reshuffling. Any other
	/// method returns null, which callers skip.
	/// </summary>
	public GameObject GetNextPrefabFromList(GameObject[] list, PropSet.PopulationMethod method, ref int lastIndex)
	{
		GameObject nextPrefab = null;
		
		switch(method)
		{
		case PropSet.PopulationMethod.InOrder:
			if (lastIndex == list.Length)
			{
				lastIndex = 0;
			}
			nextPrefab = list[lastIndex];
			lastIndex++;
			break;
		case PropSet.PopulationMethod.Random:
			nextPrefab = list[Random.Range(0, list.Length)];
			break;
		case PropSet.PopulationMethod.RandomRepeat:
			if (lastIndex == list.Length)
			{
				lastIndex = 0;
			}
			
			if (lastIndex == 0)
			{
				randomRepeatSet = UniqueRandomSet(list.Length);
			}
			nextPrefab = list[randomRepeatSet[lastIndex]];
			lastIndex++;
			break;
		}
		
		return nextPrefab;
	}
	
	/// <summary>
	/// Returns 0 to length-1 in random order by repeatedly removing a random remaining entry from a
	/// pool; a length of 0 or less yields an empty array.
	/// </summary>
	public int[] UniqueRandomSet(int length)
	{
		List<int> temp = new List<int>();
		List<int> temp2 = new List<int>();
		
		for(int i = 0; i < length; i++)
		{
			temp.Add(i);
		}
		
		while(temp.Count > 0)
		{
			int index = Random.Range(0, temp.Count);
			temp2.Add(temp[index]);
			temp.RemoveAt(index);
		}
		
		return temp2.ToArray();
	}
	
	/// <summary>
	/// Each existing instance becomes a fresh copy of its current prefab in the same spot, without
	/// re-running placement.
	/// </summary>
	public void UpdatePropPrefabs()
	{
		GameObject oldPropsParent = _propsParent;

		_propsParent = new GameObject("Props_" + this.name);
		Transform unmerged = EB.Util.GetObjectExactMatch(_aiSpline.transform.parent.gameObject, "z_unmerged").transform;
		
		_propsParent.transform.parent = unmerged;
		_propsParent.transform.localEulerAngles = Vector3.zero;
		_propsParent.transform.localPosition = Vector3.zero;

		if (oldPropsParent != null)
		for(int i = 0; i < oldPropsParent.transform.childCount; i++)
		{
			GameObject go = oldPropsParent.transform.GetChild(i).gameObject;
			// Removing the last 7 characters drops the "(Clone)" suffix Unity appends to
			// instantiated objects, recovering the prefab name.
			string prefabName = go.name.Remove(go.name.Length - 7, 7);
			
			bool writtenOver = false;
			
			// Fixed props are searched before random ones, and each entry's list before its single
			// Prefab; the first name match wins and writtenOver skips the rest.
			foreach(PropSet.FixedSidewalkProp prop in _propSet.FixedSidewalkProps)
			{
				if (writtenOver) continue;
				if (prop.PrefabList.Length > 0)
				{
					for (int j = 0; j < prop.PrefabList.Length; j++)
					{
						if (writtenOver) continue;
						if (prop.PrefabList[j].name.Equals(prefabName))
						{
							GameObject go2 = (GameObject)GameObject.Instantiate(prop.PrefabList[j].gameObject);
							go2.transform.parent = _propsParent.transform;
							// Only world rotation and position are copied onto the new instance.
							go2.transform.eulerAngles = go.transform.eulerAngles;
							go2.transform.position = go.transform.position;
							writtenOver = true;
						}
					}
				}
				if (writtenOver) continue;
				if (prop.Prefab.name.Equals(prefabName))
				{
					GameObject go2 = (GameObject)GameObject.Instantiate(prop.Prefab.gameObject);
					go2.transform.parent = _propsParent.transform;
					go2.transform.eulerAngles = go.transform.eulerAngles;
					go2.transform.position = go.transform.position;
					writtenOver = true;
				}
			}
			
			
			foreach(PropSet.RandomSidewalkProp prop in _propSet.RandomSidewalkProps)
			{
				if (writtenOver) continue;
				if (prop.PrefabList.Length > 0)
				{
					for(int j = 0; j < prop.PrefabList.Length; j++)
					{
						if (prop.PrefabList[j].name.Equals(prefabName))
						{
							if (writtenOver) continue;
							GameObject go2 = (GameObject)GameObject.Instantiate(prop.PrefabList[j].gameObject);
							go2.transform.parent = _propsParent.transform;
							go2.transform.eulerAngles = go.transform.eulerAngles;
							go2.transform.position = go.transform.position;
							writtenOver = true;
						}
					}
				}
				if (writtenOver) continue;
				if (prop.Prefab.name.Equals(prefabName))
				{
					GameObject go2 = (GameObject)GameObject.Instantiate(prop.Prefab.gameObject);
					go2.transform.parent = _propsParent.transform;
					go2.transform.eulerAngles = go.transform.eulerAngles;
					go2.transform.position = go.transform.position;
					writtenOver = true;
				}
			}
			
			if (!writtenOver)
			{
				// Unmatched instances are moved, not copied. Leaving the old parent shifts later
				// children down one slot, so i is decremented to visit the next child at the same
				// index.
				go.transform.parent = _propsParent.transform;
				i--;
			}
		}

		if (oldPropsParent != null)
		{
			// Matched originals still under the old parent are destroyed with it.
			Object.DestroyImmediate(oldPropsParent);
		}
	}
}
