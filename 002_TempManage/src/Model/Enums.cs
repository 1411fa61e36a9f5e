namespace TempManage.Model
{
	public enum DataType { Normal = 0, Mark = 1, Alarm_H = 2, Alarm_L = 3, MarkAlarm = 4, LostData = 5 }

	public enum DeviceType
	{
		Unknown, TempU03, TempU04,
		TempU06L60,
		TempU06L80, TempU06L100, TempU06L200,
		TempU08, TempU08B,
		TempU07,
		TempU07B,
		TempU02,
		TempU05,
		TempU09,
		TempU07L100, TempU07TH,
		TempU02A_N,
		VELTEVEX801_L40,
		TempU12
	}

	public enum LogType { Unknown = 0, System = 1, FDA = 2 }

	/// <summary>
	/// Audit Trail 작업 Type
	/// </summary>
	public enum OP
	{
		Unknown = 0, Login, Logout, UserAdd, UserEdit, UserLocked, UserUnlock, UpdatePassword, EndorsementAdd, EndorsementAssign, EndorsementEdit, EndorsementDelete, PermissionUpdate, SecurityUpdate, UserRoleUpdate, Upgrade,
		System, DeviceConfig, DeviceData, DataExport, DataDelete, NoteEdit, SystemSettingUpdate, DataEndorsement, DataImport, MailSend
	}

	/// <summary>
	/// 사용자 유형
	/// </summary>
	public enum UserType { Administrator = 0, User = 1 }

	/// <summary>
	/// 사용자 권한
	/// </summary>
	public enum UserPermissions { ALL = 0, ReadOnly, ReadWrite, Endorsement, Delete, AuditTrail }

	public enum TemperatureUnit { Celsius = 0, Fahrenheit = 1 }

	public enum TimeFormat { _24 = 1, _12 = 2 }

	/// <summary>
	/// AlarmSetting.L_AlarmType / H_AlarmType (device byte 0x1A = Protect)
	/// </summary>
	public enum AlarmType { Warn = 0, Protect = 1 }

	/// <summary>
	/// AlarmSetting.L_AlarmType / H_AlarmType (device byte 0x1A = Multiple)
	/// </summary>
	public enum AlarmTypes { OneTime = 0, Multiple = 1 }

	public enum ChartSets { Image = 0, LineChart = 1 }

	public enum FileTypes { Canonical = 0, Simple = 1, Condensed = 2 }

	public enum RepeatStarts { Off = 0, On = 1 }

	/// <summary>
	/// DeviceConfig.StartTime without a timed start
	/// </summary>
	public enum StartModes { Immediately = -1 }

}
