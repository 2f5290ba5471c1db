hp = 1;
