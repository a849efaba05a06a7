QuotesForm	Off			0,0,500,300		
ChartForm	Market Indexes	.DJI		500,0,500,300	Daily,0	RecentYears,1,2000-01-01T00:00:00,2000-01-01T00:00:00
ChartForm	Market Indexes	.IXIC		0,300,500,300	Daily,0	RecentYears,1,2000-01-01T00:00:00,2000-01-01T00:00:00
ChartForm	Market Indexes	.SPX		500,300,500,300	Daily,0	RecentYears,1,2000-01-01T00:00:00,2000-01-01T00:00:00
