OrdersAlertsForm				0,0,1000,250		
AccountsPositionsForm				0,250,500,350		
QuotesForm	Off			500,250,500,350		
