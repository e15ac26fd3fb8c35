/*
 * Contract for a control hosted on a live form: a name and identifier with how the identifier is
 * scoped, position and size members shaped like Windows Forms controls, visibility, and
 * design-time flags.
 */
using HelperLib;

namespace LiveForm
{
	public enum GUIDType{TypeBased, InstanceBased};

	public interface ILiveFormControl: IAttributes
	{
		string	Name			{get;set;}
		string	VisibleName		{get;}
		GUIDType GUIDType		{get;}
		string	GUID			{get;}
		int		Top				{get;set;}
		int		Bottom			{get;}
		int		Left			{get;set;}
		int		Right			{get;}
		System.Drawing.Point Location	{get;set;}
		int		Width			{get;set;}
		int		Height			{get;set;}
		System.Drawing.Size MinimumSize	{get;set;}
		System.Drawing.Rectangle Bounds	{get;set;}
		System.Drawing.Size Size		{get;set;}

		void Hide();
		void Show();
		bool KeepAspectRatio	{get;}
		bool DesignControl{get;}
		System.Drawing.Image Icon {get;}
	}
	
}
