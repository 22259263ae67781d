/*
 * A left/right option picker over a list of strings. A label shows the current value and a row of
 * dots marks its position. Selections go through SetValueByIndex or SetValueByName, which wrap or
 * check the index, refresh the label and dots, and can raise the delegates. SetSelectableValues
 * replaces the options, silently resets to index 0 and rebuilds the dots.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Falcon.UI
{
	public class SettingsSelector : MonoBehaviour
	{
		public List<string> Values = new List<string>();

		[Header("Options")]
		public TextMeshProUGUI Label;

		[Header("References")]
		[SerializeField]
		private Transform DotBar;

		[SerializeField]
		private GameObject DotPrefab;

		[SerializeField]
		private Button RightButton;

		[SerializeField]
		private Button LeftButton;

		public Color DotSelectedColor = Color.white;

		public Color DotColor = Color.grey;

		private List<GameObject> Dots = new();

		public Action<string> OnValueSelectedString;

		public Action<int> OnValueSelectedIndex;

		public Action OnValueChanged;

		public int SelectedIndex { get; private set; }


		private void Awake()
		{
			RightButton.onClick.AddListener(() => IncrementValue());
			LeftButton.onClick.AddListener(() => DecrementValue());

			if (Values.Count > 0)
			{
				// A copy is passed because SetSelectableValues clears Values before adding the
				// options; passing Values itself would leave the list empty.
				SetSelectableValues(new List<string>(Values));
			}
		}

		private void OnDestroy()
		{
			OnValueSelectedIndex = null;
			OnValueSelectedString = null;
			OnValueChanged = null;
		}

		public bool GetValueAsBool()
		{
			// Index 0 reads as false and every later index as true.
			return SelectedIndex > 0;
		}

		public T GetValueAsEnum<T>() where T : Enum
		{
			int enumInt = SelectedIndex;
			// The index is unboxed directly as T, so it equals the enum value only for int-based
			// enums numbered 0, 1, 2 in order, like the list SetSelectableValues<E> builds.
			return (T)(object)enumInt;
		}

		public void SetValueByBool(bool value, bool shouldNotify = true)
		{
			if (value == true)
			{
				SetValueByIndex(1, shouldNotify);
			}
			else
			{
				SetValueByIndex(0, shouldNotify);
			}
		}

		public void SetValueByEnum<T>(T value, bool shouldNotify = true) where T : Enum
		{
			int enumInt = (int)(object)value;
			SetValueByIndex(enumInt, shouldNotify);
		}

		public void SetValueByIndex(int index, bool shouldNotify = true)
		{
			if (Values.Count == 0)
			{
				return;
			}

			// Any negative index wraps to the last entry, and larger ones wrap by modulo; with
			// three values, -1 gives 2 and 3 gives 0.
			if (index < 0)
			{
				index = Values.Count - 1;
			}

			index = index % Values.Count;

			SelectedIndex = index;
			Label.text = Values[index];

			UpdateDotSelection();

			if(shouldNotify == true)
			{
				OnValueSelectedIndex?.Invoke(index);
				OnValueSelectedString?.Invoke(Values[index]);
				OnValueChanged?.Invoke();
			}
		}

		public void SetValueByName(string valueName, bool shouldNotify = true)
		{
			// Unknown names leave the selection and the delegates untouched.
			if (Values.Contains(valueName) == false)
			{
				return;
			}

			Label.text = valueName;
			// If names are duplicated, the first match is selected.
			int setIndex = Values.FindIndex(x => x == valueName);
			SelectedIndex = setIndex;

			UpdateDotSelection();

			if (shouldNotify == true)
			{
				// Unlike SetValueByIndex, this method does not raise OnValueChanged.
				OnValueSelectedIndex?.Invoke(setIndex);
				OnValueSelectedString?.Invoke(valueName);
			}
		}

		public void SetSelectableValues(List<string> options)
		{
			Values.Clear();
			Values.AddRange(options);
			// The selection is reset before the dots are rebuilt, so SpawnDots colours the new
			// dots from the fresh SelectedIndex.
			SetValueByIndex(0, false);
			SpawnDots();
		}

		public void SetSelectableValues<E>() where E : Enum
		{
			Values.Clear();
			Values.AddRange(Enum.GetNames(typeof(E)));
			SetValueByIndex(0, false);
			SpawnDots();
		}

		public void IncrementValue()
		{
			SetValueByIndex(SelectedIndex + 1, true);
		}

		public void DecrementValue()
		{
			SetValueByIndex(SelectedIndex - 1, true);
		}

		private void SpawnDots()
		{
			// Destroy all preexisting dots
			if (Dots.Count > 0)
			{
				foreach (GameObject dot in Dots)
				{
					Destroy(dot.gameObject);
				}

				Dots.Clear();
			}

			// Then add new ones
			for (int i = 0; i < Values.Count; i++)
			{
				// One dot is created per value under DotBar; the Destroy calls above only take
				// effect at the end of the frame.
				GameObject dot = Instantiate(DotPrefab, DotBar);
				Dots.Add(dot);

				if (i == SelectedIndex)
				{
					dot.GetComponentInChildren<Image>().color = DotSelectedColor;
				}
				else
				{
					dot.GetComponentInChildren<Image>().color = DotColor;
				}
			}
		}

		private void UpdateDotSelection()
		{
			for (int i = 0; i < Dots.Count; i++)
			{
				if (i == SelectedIndex)
				{
					Dots[i].GetComponentInChildren<Image>().color = DotSelectedColor;
				}
				else
				{
					Dots[i].GetComponentInChildren<Image>().color = DotColor;
				}
			}
		}
	}
}
